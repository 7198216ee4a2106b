/*
 * Named integer constants whose values are the byte counts 0, 1, 4, 6, 8 and 128.
 */
namespace CalraRio
{
    internal enum InputOutputDataBytes
    {
        Bytes0 = 0,
        Bytes1 = 1,
        Bytes4 = 4,
        Bytes6 = 6,
        Bytes8 = 8,
        Bytes128 = 128
    };
}
