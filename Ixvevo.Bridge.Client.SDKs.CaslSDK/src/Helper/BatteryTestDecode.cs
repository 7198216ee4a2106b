/*
 * Decodes a battery's manufacturer code and serial number into warranty years, design cycle count,
 * pack supplier, calibration type and manufacture date, and uses supplier and date to flag deep
 * discharge or low voltage from four cell voltage readings. Most methods test the manufacturer
 * code against some of the same shapes, in this order: three digits then a dash, two digits then a
 * dash, a "BP" prefix, and a leading nonzero digit, each reading a different position.
 * BatteryCheckDeepDischargeAndLowVoltage first calls BatteryGetPackSupplier and
 * GetBatteryDateFromSerialNumber, stops if either fails, then picks voltage bands by supplier and
 * year. Calibration types for codes outside the digit shapes come from two static tables searched
 * in turn. Results and failures are reported through BatteryTestWriteLog, which blocks until its
 * logging task finishes.
 */
using System;

namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper
{
    public partial class BatteryTestDecode
    {
        /// <summary>
        /// Pairs a manufacturer code with an optional system ID and a numeric type; the two
        /// calibration tables below are built from it, with SystemID left null in the table matched
        /// by code alone.
        /// </summary>
        public struct SYSDIAGBATTERIESTYPE
        {
            public string ManufacturerName;
            public string SystemID;
            /// <summary>
            /// The calibration type GetBatteryCalibrationType returns when this entry matches.
            /// </summary>
            public ushort Type;

            /// <summary>
            /// Chains to the three-argument constructor with a null SystemID, for entries that
            /// match on the code alone.
            /// </summary>
            public SYSDIAGBATTERIESTYPE(string manufacturerName, ushort type) : this(manufacturerName, null, type)
            {
            }

            public SYSDIAGBATTERIESTYPE(string manufacturerName, string systemId, ushort type)
            {
                ManufacturerName = manufacturerName;
                SystemID = systemId;
                Type = type;
            }
        }

        /// <summary>
        /// Accepts '0' to '9' and 'A' to 'C' in the supplier position of the three-digit form.
        /// Passing does not guarantee a supplier, since '0' and '6' map to none in
        /// BatteryGetPackSupplier.
        /// </summary>
        private bool isPackSupplierValid(char c)
        {
            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'C'))
                return true;

            return false;
        }
        /// <summary>
        /// Reads the warranty in years from the first character of the code. Conditions
        /// short-circuit, so later positions are read only when earlier ones match, but at least
        /// one character is needed. Example: "312-5" and "31-5" both give 3, "BPxx" gives 3, "5XYZ"
        /// gives 5, and "LGCA" or "0BF2" keep the default of 1.
        /// </summary>
        public ushort GetBatteryWarrantyLength(string pManufacturer)
        {
            ushort pWarrantyLength = 1; // Default 1 year for Z- type batteries
            if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && Char.IsDigit(pManufacturer, 2) && pManufacturer[3] == '-')
                pWarrantyLength = (ushort)(pManufacturer[0] - '0');
            else if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && pManufacturer[2] == '-')
                pWarrantyLength = (ushort)(pManufacturer[0] - '0');
            else if (pManufacturer[0] == 'B' && pManufacturer[1] == 'P')
                pWarrantyLength = 3;
            else if (Char.IsDigit(pManufacturer, 0) && pManufacturer[0] != '0')
                pWarrantyLength = (ushort)(pManufacturer[0] - '0');

            // A leading 8 yields 8 from the branches above and is capped to 3 here; "8SSY" fails
            // the dash shapes on 'S', reaches the single-digit branch, and returns 3.
            if (pWarrantyLength == 8)
                pWarrantyLength = 3;

            return (pWarrantyLength);
        }
        /// <summary>
        /// Maps a digit class to a cycle count: 1 to 300, 2 to 600, 3 to 1000, 5 to 500, 8 to 1000.
        /// The three-digit form reads its third digit, the other shapes read the first. A digit
        /// outside that list returns nothing in its block and falls through to the later checks.
        /// </summary>
        public ushort GetBatteryDesignCycleCount(string pManufacturer)
        {
            ushort pDesignCount = 300; // Default for z- type batteries

            if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && Char.IsDigit(pManufacturer, 2) && pManufacturer[3] == '-')
            {
                // Example: "128-" gives 1000. With "124-" the third digit is unmapped, the
                // two-digit test then fails on '4', and the leading-digit block returns 300 for
                // '1'.
                if (pManufacturer[2] == '1') return (300);
                if (pManufacturer[2] == '2') return (600);
                if (pManufacturer[2] == '3') return (1000);
                if (pManufacturer[2] == '5') return (500);
                if (pManufacturer[2] == '8') return (1000);
            }

            // The two-digit form takes the cycle class from its first digit, so "21-5" gives 600.
            if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && pManufacturer[2] == '-')
            {
                if (pManufacturer[0] == '1') return (300);
                if (pManufacturer[0] == '2') return (600);
                if (pManufacturer[0] == '3') return (1000);
                if (pManufacturer[0] == '5') return (500);
                if (pManufacturer[0] == '8') return (1000);
            }

            if (pManufacturer[0] == 'B' && pManufacturer[1] == 'P')
                return 1000;

            // Also reached by codes whose dash shapes failed above; a leading 4, 6, 7 or 9 finds
            // no mapping here and, like a leading 0, ends with the default 300.
            if (Char.IsDigit(pManufacturer, 0) && pManufacturer[0] != '0')
            {
                if (pManufacturer[0] == '1') return (300);
                if (pManufacturer[0] == '2') return (600);
                if (pManufacturer[0] == '3') return (1000);
                if (pManufacturer[0] == '5') return (500);
                if (pManufacturer[0] == '8') return (1000);
            }

            return pDesignCount;
        }

        /// <summary>
        /// Calibration types for codes matched by name alone; GetBatteryCalibrationType searches
        /// this table first and returns on the first entry that matches.
        /// </summary>
        private static SYSDIAGBATTERIESTYPE[] SysDiagsManufacturerOnlyType =
        {
            //    MfgName                        MfgType
            new SYSDIAGBATTERIESTYPE("8SSY", 9),
            new SYSDIAGBATTERIESTYPE("LGCA", 5),
            new SYSDIAGBATTERIESTYPE("LGC-", 5),
            new SYSDIAGBATTERIESTYPE("PANA", 8),
            new SYSDIAGBATTERIESTYPE("SANY", 8),
            new SYSDIAGBATTERIESTYPE("SAMS", 5),
            new SYSDIAGBATTERIESTYPE("SIMP", 1),
            new SYSDIAGBATTERIESTYPE("SMP-", 1),
            new SYSDIAGBATTERIESTYPE("STL-", 3),
            new SYSDIAGBATTERIESTYPE("STLC", 3),
            new SYSDIAGBATTERIESTYPE("TOSH", 3), // Toshiba battery pack, treat as STL
            new SYSDIAGBATTERIESTYPE("CAS-", 7),
            new SYSDIAGBATTERIESTYPE("SOT-", 9),
            new SYSDIAGBATTERIESTYPE("COS-", 10),
            new SYSDIAGBATTERIESTYPE("ATL-", 11),
            new SYSDIAGBATTERIESTYPE("SUN-", 12),
            new SYSDIAGBATTERIESTYPE("DYN-", 2)
        };

        /// <summary>
        /// Calibration types that need both the manufacturer code and the machine's system ID to
        /// match; searched only after the code-only table finds nothing.
        /// </summary>
        private static SYSDIAGBATTERIESTYPE[] SysDiagsBatteriesType =
        {// MfgName    ProductID   type
            new SYSDIAGBATTERIESTYPE("283F", "494E", 1),
            new SYSDIAGBATTERIESTYPE("283F", "4940", 1),
            new SYSDIAGBATTERIESTYPE("0BF2", "4F04", 1),
            new SYSDIAGBATTERIESTYPE("1904", "4B75", 1),
            new SYSDIAGBATTERIESTYPE("1904", "4B56", 1),
            new SYSDIAGBATTERIESTYPE("1271", "38FC", 1),
            new SYSDIAGBATTERIESTYPE("5D5D", "9399", 1),
            new SYSDIAGBATTERIESTYPE("5D5D", "2982", 1),
            new SYSDIAGBATTERIESTYPE("5D5D", "7559", 1),
            new SYSDIAGBATTERIESTYPE("5D5D", "9A71", 1),
            new SYSDIAGBATTERIESTYPE("5D5D", "2751", 1)
        };

        /// <summary>
        /// Decodes the pack supplier from the character after the dash: position 4 in the
        /// three-digit form, position 3 in the two-digit form. PACK_SUPPLIER_MAX is the not-found
        /// result that callers test for. Example: "123-5" gives Samsung, "12-4" gives LGC, and
        /// "123-6" or "ABCD" give PACK_SUPPLIER_MAX.
        /// </summary>
        public PACK_SUPPLIER BatteryGetPackSupplier(string Manufacturer)
        {
            PACK_SUPPLIER PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_MAX;
            // Position 4 is read once the first four characters match, so a three-digit code needs
            // a fifth character. If that character fails isPackSupplierValid, the two-digit test
            // runs next and fails on the third digit, so "123-Z" ends as PACK_SUPPLIER_MAX.
            if (Char.IsDigit(Manufacturer, 0) && Char.IsDigit(Manufacturer, 1) && Char.IsDigit(Manufacturer, 2) && Manufacturer[3] == '-' && isPackSupplierValid(Manufacturer[4]))
            {
                if (Manufacturer[4] == '1') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SIMPLO;
                else if (Manufacturer[4] == '2') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_DYNAPACK;
                else if (Manufacturer[4] == '3') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_STL;
                else if (Manufacturer[4] == '4') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_LGC;
                else if (Manufacturer[4] == '5') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SAMSUNG;
                else if (Manufacturer[4] == '7') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_CELXPERT;
                else if (Manufacturer[4] == '8') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_PANASONIC_SANYO;
                else if (Manufacturer[4] == '9') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SONY;
                else if (Manufacturer[4] == 'A') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_COSMX;
                else if (Manufacturer[4] == 'B') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_ATL;
                else if (Manufacturer[4] == 'C') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SUNWODA;
            }
            else if (Char.IsDigit(Manufacturer, 0) && Char.IsDigit(Manufacturer, 1) && Manufacturer[2] == '-' && Char.IsDigit(Manufacturer, 3))
            {
                // The two-digit form accepts digits only, so the letter suppliers A to C are
                // reachable only through the three-digit form; '0' and '6' leave the result at
                // PACK_SUPPLIER_MAX.
                if (Manufacturer[3] == '1') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SIMPLO;
                else if (Manufacturer[3] == '2') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_DYNAPACK;
                else if (Manufacturer[3] == '3') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_STL;
                else if (Manufacturer[3] == '4') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_LGC;
                else if (Manufacturer[3] == '5') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SAMSUNG;
                else if (Manufacturer[3] == '7') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_CELXPERT;
                else if (Manufacturer[3] == '8') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_PANASONIC_SANYO;
                else if (Manufacturer[3] == '9') PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_SONY;
            }
            else
            {
                PackSupplier = PACK_SUPPLIER.PACK_SUPPLIER_MAX;
            }
            // Every outcome, PACK_SUPPLIER_MAX included, is logged before returning.
            BatteryTestWriteLog("BatteryGetPackSupplier() : PackSupplier: " + PackSupplier.ToString() + "\n");
            return PackSupplier;
        }

        /// <summary>
        /// The calibration type is the second digit in all three digit forms. Other codes are
        /// looked up by name alone, then by name together with the system ID (the SMBIOS
        /// baseboard product) of the machine.
        /// </summary>
        public ushort GetBatteryCalibrationType(string pManufacturer, string pSystemID)
        {
            ushort pCalibrationType = 4; // Default calibration type

            // Example: "312-5" gives 1 from its second character, and so does "31-5" in the next
            // block.
            if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && Char.IsDigit(pManufacturer, 2) && pManufacturer[3] == '-')
            {
                pCalibrationType = (ushort)(pManufacturer[1] - '0');
                return (pCalibrationType);
            }

            if (Char.IsDigit(pManufacturer, 0) && Char.IsDigit(pManufacturer, 1) && pManufacturer[2] == '-')
            {
                pCalibrationType = (ushort)(pManufacturer[1] - '0');
                return (pCalibrationType);
            }

            // A leading '0' skips this form, so codes like "0BF2" reach the table lookups, and so
            // do codes like "8SSY" whose second character is not a digit.
            if (Char.IsDigit(pManufacturer, 0) && pManufacturer[0] != '0' && Char.IsDigit(pManufacturer, 1))
            {
                pCalibrationType = (ushort)(pManufacturer[1] - '0');
                return (pCalibrationType);
            }

            // First try manufacturer only matching
            foreach (SYSDIAGBATTERIESTYPE type_check in SysDiagsManufacturerOnlyType)
            {
                // Matching ignores case under the current culture, so "lgca" matches "LGCA"; the
                // system ID plays no part in this table.
                if (string.Equals(pManufacturer, type_check.ManufacturerName, StringComparison.CurrentCultureIgnoreCase))
                {
                    pCalibrationType = type_check.Type;
                    return (pCalibrationType);
                }
            }

            // Next, try full match with ProductID
            foreach (SYSDIAGBATTERIESTYPE type_check in SysDiagsBatteriesType)
            {
                // Both the code and the system ID must match; a null pSystemID matches none of
                // these entries, since each has a system ID set.
                if (string.Equals(pManufacturer, type_check.ManufacturerName, StringComparison.CurrentCultureIgnoreCase) && string.Equals(pSystemID, type_check.SystemID, StringComparison.CurrentCultureIgnoreCase))
                {
                    pCalibrationType = type_check.Type;
                    return (pCalibrationType);
                }
            }
            // Reached when no digit shape and no table entry matches, returning the default 4.
            return (pCalibrationType);
        }

        /// <summary>
        /// Looks for a date that follows a whitespace character in the serial number, trying every
        /// YYYY/MM/DD position first and then every MM/DD/YYYY position. The ref values are written
        /// only when it returns true; on false they keep whatever the caller passed in.
        /// </summary>
        public bool GetBatteryDateFromSerialNumber(string SerialNumber, ref uint MFGYear, ref uint MFGMonth, ref uint MFGDay)
        {
            int i;
            uint year, month, day;

            bool foundvaliddate = false;
            string part1, part2, part3;
            // These placeholders hold no digits, so the digit test in each loop fails until a
            // slash pattern has been copied into the parts.
            part1 = "MM";
            part2 = "DD";
            part3 = "YYYY";

            // Only whitespace positions are tried as the start of a date; a date at the very start
            // of the string, with nothing before it, is not found.
            for (i = 0; i < SerialNumber.Length; i++)
            {
                if (!(SerialNumber[i].Equals(' ') ||
                    SerialNumber[i].Equals('\t') ||
                    SerialNumber[i].Equals('\n') ||
                    SerialNumber[i].Equals('\r') ||
                    SerialNumber[i].Equals('\f') ||
                    SerialNumber[i].Equals('\v'))) continue;

                // Ten characters must follow the whitespace for either pattern; any later
                // whitespace would be even closer to the end, so the scan stops here.
                if (i + 10 >= SerialNumber.Length) break;

                // YYYY/MM/DD
                if (SerialNumber[i + 5] == '/' && SerialNumber[i + 8] == '/')
                {
                    // Example: "ABC 2019/05/17" has a space at index 3 and slashes at 8 and 11,
                    // giving month "05", day "17" and year "2019".
                    part1 = SerialNumber.Substring(i + 6, 2);
                    part2 = SerialNumber.Substring(i + 9, 2);
                    part3 = SerialNumber.Substring(i + 1, 4);
                }
                // Runs at every whitespace, not only after a slash match, but the parts then hold
                // placeholders or an earlier rejected copy, so it passes only right after an
                // all-digit date was copied.
                if (Char.IsDigit(part1, 0) && Char.IsDigit(part1, 1) &&
                    Char.IsDigit(part2, 0) && Char.IsDigit(part2, 1) &&
                    Char.IsDigit(part3, 0) && Char.IsDigit(part3, 1) && Char.IsDigit(part3, 2) && Char.IsDigit(part3, 3))
                {
                    foundvaliddate = true;
                    break;
                }
            } //End of for

            // Try other battery date formats
            if (!foundvaliddate)
            {
                // Try other battery date formats
                for (i = 0; i < SerialNumber.Length; i++)
                {
                    if (!(SerialNumber[i].Equals(' ') ||
                        SerialNumber[i].Equals('\t') ||
                        SerialNumber[i].Equals('\n') ||
                        SerialNumber[i].Equals('\r') ||
                        SerialNumber[i].Equals('\f') ||
                        SerialNumber[i].Equals('\v'))) continue;
                    if (i + 10 >= SerialNumber.Length) break;

                    // MM/DD/YYYY
                    if (SerialNumber[i + 3] == '/' && SerialNumber[i + 6] == '/')
                    {
                        // Example: "SN 05/17/2019" has a space at index 2 and slashes at 5 and 8,
                        // giving the same month, day and year as the first pattern.
                        part1 = SerialNumber.Substring(i + 1, 2);
                        part2 = SerialNumber.Substring(i + 4, 2);
                        part3 = SerialNumber.Substring(i + 7, 4);
                    }
                    if (Char.IsDigit(part1, 0) && Char.IsDigit(part1, 1) &&
                        Char.IsDigit(part2, 0) && Char.IsDigit(part2, 1) &&
                        Char.IsDigit(part3, 0) && Char.IsDigit(part3, 1) && Char.IsDigit(part3, 2) && Char.IsDigit(part3, 3))
                    {
                        foundvaliddate = true;
                        break;
                    }
                } //End of for
            }

            if (foundvaliddate)
            {
                // Each digit is converted by its offset from '0'; "2019" becomes 2*1000 + 0*100 +
                // 1*10 + 9 = 2019.
                month = (uint)((part1[0] - '0') * 10 + (part1[1] - '0'));
                day = (uint)((part2[0] - '0') * 10 + (part2[1] - '0'));
                year = (uint)((part3[0] - '0') * 1000 + (part3[1] - '0') * 100 + (part3[2] - '0') * 10 + (part3[3] - '0'));

                // Accepts months 1 to 12, days 1 to 31 whatever the month, and years from 2000 on;
                // a well-formed but out-of-range date such as 13/01/2019 returns false with no
                // further search.
                if (month > 0 && month < 13 && day > 0 && day < 32 && year > 1999)
                {
                    MFGYear = year;
                    MFGMonth = month;
                    MFGDay = day;
                    return true;
                }
            }
            return false;
        }
        static async System.Threading.Tasks.Task<int> WriteLog(String Message)
        {
            return 1;
        }
        /// <summary>
        /// Runs WriteLog on a thread-pool task and blocks until it completes; any exception, which
        /// Wait wraps in an AggregateException, is discarded, and the method returns 1 in every
        /// case.
        /// </summary>
        public int BatteryTestWriteLog(String Message)
        {
            try
            {
                System.Threading.Tasks.Task.Run(
                        async () =>
                        {
                            return await WriteLog(Message);
                        }).Wait();
            }
            catch (Exception)
            {
            }
            return 1;
        }

        /// <summary>
        /// Returns without touching either flag if the supplier is unknown or no date is found.
        /// Otherwise flags are only ever set to true, never cleared, so values already true on
        /// entry stay true. Suppliers that are not checked, and older packs with bands of their
        /// own, return before the general checks.
        /// </summary>
        public void BatteryCheckDeepDischargeAndLowVoltage(ref BatteryData BatteryData, ref BatteryFunctionalTest.BatteryInfo BatteryInfo)
        {
            PACK_SUPPLIER PackSupplier;
            UInt32 Year = 0, Month = 0, Day = 0;
            // Both the supplier and the manufacture date must be decoded before any flag can
            // change; either failure is logged and ends the check.
            PackSupplier = BatteryGetPackSupplier(BatteryData.Manufacturer);
            if (PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_MAX)
            {
                BatteryTestWriteLog("BatteryCheckDeepDischargeAndLowVoltage(): Failed getting Battery Pack Supplier.\n");
                return;
            }
            if (!GetBatteryDateFromSerialNumber(BatteryData.SerialNumber, ref Year, ref Month, ref Day))
            {
                BatteryTestWriteLog("BatteryCheckDeepDischargeAndLowVoltage: Failed getting Battery Manufacture Date.\n");
                return;
            }

            // Check Pack Supplier
            if (PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_SONY || PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_STL || PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_CELXPERT)
            {
                BatteryTestWriteLog("Do not check for Deep Discharge or Low Voltage. Battery Pack Supplier Index is " + PackSupplier.ToString() + "\n");
                return;
            }
            else if (PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_SAMSUNG || PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_LGC)
            {
                // From 2018 on, Samsung and LGC packs fall through to the general checks at the
                // end.
                if (Year < 2018)
                {
                    BatteryTestWriteLog("Do not check for Deep Discharge or Low Voltage. Battery Pack Supplier is " + PackSupplier.ToString() + "Date : " + Month.ToString() + "/" + Day.ToString() + "/" + Year.ToString() + "\n");
                    return;
                }
            }
            else if (PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_DYNAPACK)
            {
                // Dynapack packs from 2018 on fall through to the general checks; earlier ones
                // return after the wider bands.
                if (Year < 2018)
                {
                    // A reading of 0 never sets a flag. Older Dynapack and Simplo packs use wider
                    // bands instead of the general checks: low voltage below 2000, deep discharge
                    // from 2000 up to 2999.
                    if (BatteryInfo.CellVoltage1 > 0 && BatteryInfo.CellVoltage1 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage2 > 0 && BatteryInfo.CellVoltage2 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage3 > 0 && BatteryInfo.CellVoltage3 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage4 > 0 && BatteryInfo.CellVoltage4 < 2000)
                        BatteryData.LowVoltageDisable = true;

                    if (BatteryInfo.CellVoltage1 >= 2000 && BatteryInfo.CellVoltage1 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage2 >= 2000 && BatteryInfo.CellVoltage2 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage3 >= 2000 && BatteryInfo.CellVoltage3 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage4 >= 2000 && BatteryInfo.CellVoltage4 < 3000)
                        BatteryData.DeepDischarge = true;
                    return;
                }
            }
            else if (PackSupplier == PACK_SUPPLIER.PACK_SUPPLIER_SIMPLO)
            {
                // Simplo uses the wider bands only for packs made before 2015, a different cut-off
                // year from Dynapack.
                if (Year < 2015)
                {
                    if (BatteryInfo.CellVoltage1 > 0 && BatteryInfo.CellVoltage1 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage2 > 0 && BatteryInfo.CellVoltage2 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage3 > 0 && BatteryInfo.CellVoltage3 < 2000)
                        BatteryData.LowVoltageDisable = true;
                    if (BatteryInfo.CellVoltage4 > 0 && BatteryInfo.CellVoltage4 < 2000)
                        BatteryData.LowVoltageDisable = true;

                    if (BatteryInfo.CellVoltage1 >= 2000 && BatteryInfo.CellVoltage1 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage2 >= 2000 && BatteryInfo.CellVoltage2 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage3 >= 2000 && BatteryInfo.CellVoltage3 < 3000)
                        BatteryData.DeepDischarge = true;
                    if (BatteryInfo.CellVoltage4 >= 2000 && BatteryInfo.CellVoltage4 < 3000)
                        BatteryData.DeepDischarge = true;
                    return;
                }
            }

            // General checks
            if (BatteryInfo.CellVoltage1 > 0 && BatteryInfo.CellVoltage1 < 1500)
                BatteryData.LowVoltageDisable = true;
            if (BatteryInfo.CellVoltage2 > 0 && BatteryInfo.CellVoltage2 < 1500)
                BatteryData.LowVoltageDisable = true;
            if (BatteryInfo.CellVoltage3 > 0 && BatteryInfo.CellVoltage3 < 1500)
                BatteryData.LowVoltageDisable = true;
            if (BatteryInfo.CellVoltage4 > 0 && BatteryInfo.CellVoltage4 < 1500)
                BatteryData.LowVoltageDisable = true;

            // General bands: low voltage covers 1 to 1499 and deep discharge 1500 to 2999; any
            // single cell in range sets its flag, and 3000 or more sets nothing. Panasonic/Sanyo,
            // CosMX, ATL and Sunwoda packs always reach these checks. Example: a cell reading 1800
            // sets DeepDischarge here but LowVoltageDisable under the older Dynapack and Simplo
            // bands.
            if (BatteryInfo.CellVoltage1 >= 1500 && BatteryInfo.CellVoltage1 < 3000)
                BatteryData.DeepDischarge = true;
            if (BatteryInfo.CellVoltage2 >= 1500 && BatteryInfo.CellVoltage2 < 3000)
                BatteryData.DeepDischarge = true;
            if (BatteryInfo.CellVoltage3 >= 1500 && BatteryInfo.CellVoltage3 < 3000)
                BatteryData.DeepDischarge = true;
            if (BatteryInfo.CellVoltage4 >= 1500 && BatteryInfo.CellVoltage4 < 3000)
                BatteryData.DeepDischarge = true;
        }
    }
}
