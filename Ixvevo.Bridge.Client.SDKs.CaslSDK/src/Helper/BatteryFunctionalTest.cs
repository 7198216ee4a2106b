/*
 * Grades one battery from a set of readings and condition flags into a numeric result code, cast
 * to ushort from the private BatteryTestResults enum. HpBatteryFunctionalTestLogic runs its checks
 * in a fixed order and returns at the first one that fires: temperature, cell voltage spread,
 * design voltage and cell count, the optional charge checks, capacity, calibration and then charge
 * level. Each of these returns first writes a log line through a new BatteryTestDecode.
 * HpBatteryChargeTestLogic runs only the charge checks. Both methods use BatteryChargeState, which
 * tests pack voltage and current against a design-pack table or fallback voltage ranges.
 */
namespace Ixvevo.Bridge.Client.SDKs.CaslSDK.Helper
{
    public class BatteryFunctionalTest
    {
        /// <summary>
        /// Codes are grouped into bands: 0-5 pass, 32-36 calibrate, 48-52 weak, 64-73 hard faults,
        /// 96 no battery, 112-116 very weak, and 144-149 errors. In the calibrate, weak and
        /// very-weak bands, and in the first five pass codes, the qualifiers follow the same order
        /// after the base: NO_AC, MULTI_BATTERY, TEMP, DEEP_DISCHARGE. The offset from the base
        /// therefore names the qualifier; for example, WEAK_TEMP is 48 + 3 = 51.
        /// </summary>
        private enum BatteryTestResults
        {
            BATT_TEST_OK = 0,
            BATT_TEST_OK_NO_AC,
            BATT_TEST_OK_MULTI_BATTERY,
            BATT_TEST_OK_TEMP,
            BATT_TEST_OK_DEEP_DISCHARGE,
            BATT_TEST_OK_LOW_AMBIENT_TEMP,

            BATT_TEST_CALIBRATE = 32,
            BATT_TEST_CALIBRATE_NO_AC,              /* (33) */
            BATT_TEST_CALIBRATE_MULTI_BATTERY,      /* (34) */
            BATT_TEST_CALIBRATE_TEMP,               /* (35) */
            BATT_TEST_CALIBRATE_DEEP_DISCHARGE,     /* (36) */

            BATT_TEST_WEAK = 48,
            BATT_TEST_WEAK_NO_AC,                    /* (49) */
            BATT_TEST_WEAK_MULTI_BATTERY,            /* (50) */
            BATT_TEST_WEAK_TEMP,                     /* (51) */
            BATT_TEST_WEAK_DEEP_DISCHARGE,           /* (52) */

            BATT_TEST_BAD_CELL = 64,                /* (64) */
            BATT_TEST_TEMPERATURE_ALARM,            /* (65) */
            BATT_TEST_BLOWN_FUSE,                   /* (66) */
            BATT_TEST_OVER_CHARGE_ALARM,            /* (67) */
            BATT_TEST_BAD_DESIGN_VOLTAGE,           /* (68) */
            BATT_TEST_NOT_CHARGING,                 /* (69) */
            BATT_TEST_VOLTAGE_OUT_OF_SPEC,          /* (70) */
            BATT_TEST_CORRUPT_CAPACITY,             /* (71) */
            BATT_TEST_TRICKLE_OVERCHARGE,           /* (72) */
            BATT_TEST_LOW_VOLTAGE_DISABLE,          /* (73) */
            BATT_TEST_NO_BATTERY = 96,              /* (96) */

            BATT_TEST_VERY_WEAK = 112,
            BATT_TEST_VERY_WEAK_NO_AC,                  /* (113) */
            BATT_TEST_VERY_WEAK_MULTI_BATTERY,          /* (114) */
            BATT_TEST_VERY_WEAK_TEMP,                   /* (115) */
            BATT_TEST_VERY_WEAK_DEEP_DISCHARGE,         /* (116) */

            BATT_TEST_BATTERY_INVALID_DATA_RETURNED = 144, /*(144)*/
            BATT_TEST_BATTERY_COMM_FAILURE,             /* (145) */
            BATT_TEST_BATTERY_BUSY,                     /* (146) */
            BATT_TEST_SOFTWARE_ERROR,                   /* (147) */
            BATT_TEST_BIOS_CHARGE_ERROR = 149,          /* (149) */
        };

        /// <summary>
        /// One row of the design-pack table in BatteryChargeState. The voltages are compared in mV,
        /// and Current is the mA limit above which a low pack voltage counts as trickle overcharge.
        /// </summary>
        public struct BatteryDesignPackInfo
        {
            public ushort DesignVoltage;
            public ushort UpperVoltage;
            public ushort LowerVoltage;
            public ushort Current;
        }

        public struct BatteryInfo
        {
            /* WHEN SELECTED VIA WMI ON BATTERY: */
            public ushort CellVoltage1;
            public ushort CellVoltage2;
            public ushort CellVoltage3;
            public ushort CellVoltage4;
            /// <summary>
            /// Compared with 500 in BatteryChargeState and with 10000 in the not-charging check. A
            /// zero value is one of the conditions for the blown-fuse result.
            /// </summary>
            public ushort Current;
            public ushort CycleCount;
            public ushort DesignCapacity;
            public ushort DesignVoltage;
            public ushort FullChargeCapacity;
            /// <summary>
            /// A value above 5 sends HpBatteryFunctionalTestLogic into the calibration results, 32
            /// to 36, unless an earlier check has already returned.
            /// </summary>
            public ushort MaxError;
            /// <summary>
            /// A bitmask that is tested against the BATT_STATUS_* constants below.
            /// </summary>
            public ushort StatusWord;
            /// <summary>
            /// Logged as degrees C. A value above 80 fails at once, and a value below 45 together
            /// with the over-temperature alarm bit leads to the temperature-alarm path.
            /// </summary>
            public ushort Temperature;
            public ushort Voltage;
        }

        /// <summary>
        /// The blown-fuse test masks StatusWord with this value and requires the result to equal
        /// TERMINATE_CHARGE_ALARM, meaning bit 14 is set and bit 5 (FULLY_CHARGED) is clear. For
        /// example, 0x40C0 &amp; 0x4020 = 0x4000 matches, while 0x40E0 &amp; 0x4020 = 0x4020 does
        /// not.
        /// </summary>
        private const int BATT_STATUS_CHARGING_FUSE = 0x4020;               /* bits 5,14 */
        /// <summary>
        /// These are single-bit flags of StatusWord. The tests here read OVER_TEMP_ALARM,
        /// TERMINATE_CHARGE_ALARM, DISCHARGING and FULLY_CHARGED.
        /// </summary>
        public const int BATT_STATUS_OVER_CHARGED_ALARM = 0x8000;
        public const int BATT_STATUS_TERMINATE_CHARGE_ALARM = 0x4000;
        public const int BATT_STATUS_RESERVED_1 = 0x2000;
        public const int BATT_STATUS_OVER_TEMP_ALARM = 0x1000;
        public const int BATT_STATUS_TERMINATE_DISCHARGE_ALARM = 0x0800;
        public const int BATT_STATUS_RESERVED_2 = 0x0400;
        public const int BATT_STATUS_REMAINING_CAPACITY_ALARM = 0x0200;
        public const int BATT_STATUS_REMAINING_TIME_ALARM = 0x0100;
        public const int BATT_STATUS_INITIALIZED = 0x0080;
        public const int BATT_STATUS_DISCHARGING = 0x0040;
        public const int BATT_STATUS_FULLY_CHARGED = 0x0020;
        public const int BATT_STATUS_FULLY_DISCHARGED = 0x0010;

        /// <summary>
        /// Since the behavior is the same whether it be called from HpBatteryFunctionalTestLogic or HpBatteryChargeTestLogic;
        /// this helper method is called by both.
        /// </summary>
        private static ushort BatteryChargeState( ushort DesignVoltage, ushort Voltage, ushort Current)
        {
            // An exact DesignVoltage match in this table decides the result on its own. A voltage
            // above UpperVoltage is out of spec, and one below LowerVoltage while Current exceeds
            // the row's limit is trickle overcharge. Otherwise the result is 0. The array is
            // rebuilt on every call.
            BatteryDesignPackInfo[] BattDsnPack = new BatteryDesignPackInfo[]
            {
                new BatteryDesignPackInfo { DesignVoltage = 14240, UpperVoltage = 17440, LowerVoltage = 9840, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 15400, UpperVoltage = 18000, LowerVoltage = 10200, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 15440, UpperVoltage = 18000, LowerVoltage = 10200, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 15520, UpperVoltage = 18040, LowerVoltage = 8700, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 15560, UpperVoltage = 18420, LowerVoltage = 8700, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 10680, UpperVoltage = 13080, LowerVoltage = 7380, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 11550, UpperVoltage = 13500, LowerVoltage = 7650, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 11580, UpperVoltage = 13500, LowerVoltage = 7650, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 11640, UpperVoltage = 13500, LowerVoltage = 7650, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 7120, UpperVoltage = 8720, LowerVoltage = 4920, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 7700, UpperVoltage = 9000, LowerVoltage = 5100, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 7720, UpperVoltage = 9000, LowerVoltage = 5100, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 3850, UpperVoltage = 4500, LowerVoltage = 2550, Current = 500 },
	            new BatteryDesignPackInfo { DesignVoltage = 3560, UpperVoltage = 4360, LowerVoltage = 2460, Current = 500 }
            };

            for (ushort i = 0; i < (BattDsnPack.Length); i++)
            {
                if (DesignVoltage == BattDsnPack[i].DesignVoltage)
                {
                    if (Voltage > BattDsnPack[i].UpperVoltage)
                    {
                        return (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC;
                    }
                    else if ((Voltage < BattDsnPack[i].LowerVoltage) && (Current > BattDsnPack[i].Current))
                    {
                        return (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE;
                    }
                    // A matched row returns here, so the range fallbacks below are never reached
                    // for design voltages that appear in the table.
                    return 0;
                }
            }

            // This fallback applies to design voltages with no table row. For example, 14400 is
            // not in the table and falls in 12000-15519, so Voltage 17700 gives
            // VOLTAGE_OUT_OF_SPEC, and Voltage 9800 with Current 600 gives TRICKLE_OVERCHARGE. The
            // ranges do not overlap, so a reading that passes one range's checks falls through the
            // others to 0.
            if ((DesignVoltage >= 12000) && (DesignVoltage < 15520))
            {
                if (Voltage > 17600)
                {
                    return (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC;
                }
                else if ((Voltage < 10000) && (Current > 500))
                {
                    return (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE;
                }
            }

            // The bounds are inclusive: 10800-11400, upper limit 13200, trickle below 7500 at more
            // than 500 mA.
            if ((DesignVoltage >= 10800) && (DesignVoltage <= 11400))
            {
                if (Voltage > 13200)
                {
                    return (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC;
                }
                else if ((Voltage < 7500) && (Current > 500))
                {
                    return (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE;
                }
            }

            // The bounds are inclusive: 7200-7600, upper limit 8800, trickle below 5000 at more
            // than 500 mA.
            if ((DesignVoltage >= 7200) && (DesignVoltage <= 7600))
            {
                if (Voltage > 8800)
                {
                    return (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC;
                }
                else if ((Voltage < 5000) && (Current > 500))
                {
                    return (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE;
                }
            }

            // The bounds are inclusive: 3600-3800, upper limit 4400, trickle below 2500 at more
            // than 500 mA.
            if ((DesignVoltage >= 3600) && (DesignVoltage <= 3800))
            {
                if (Voltage > 4400)
                {
                    return (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC;
                }
                else if ((Voltage < 2500) && (Current > 500))
                {
                    return (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE;
                }
            }
            // A design voltage outside every row and range also lands here. The 0 returned equals
            // BATT_TEST_OK, and callers compare only against the two fault codes.
            return 0;

        }

        /// <summary>
        /// Priority decides the result when several conditions hold. For example, a battery at 20%
        /// charge with MaxError 8 reports a calibrate code (32-36), not very weak, because the
        /// calibration block returns first. BatteryCount matters only together with BatteryCharge
        /// being false.
        /// </summary>
        public ushort HpBatteryFunctionalTestLogic(BatteryInfo BatteryData, bool ACPowerOn,
                                                          ushort ChargeCapacity,
                                                          bool ChargeTest, bool BatteryCharge, bool TempCharge,
                                                          bool DeepDischarge, bool FullCharge,
                                                          bool LowVoltageDisable,
                                                          bool BatteryLowTemp, ushort BatteryCount)
        {
            ushort CellLowVolt, CellHighVolt, CellCount;
            BatteryTestDecode BattDecode = new BatteryTestDecode();

            // This is seeded because the one-cell branch never reads it, yet the spread check
            // below still names the variable.
            CellLowVolt = 0;

            // This check precedes everything else, so an overheated pack reports TEMPERATURE_ALARM
            // (65) whatever its other readings are.
            if (BatteryData.Temperature > 80)
            {
                BattDecode.BatteryTestWriteLog("Battery temperature is  (" + BatteryData.Temperature.ToString() + "C) over upper limit\n");
                return (ushort)BatteryTestResults.BATT_TEST_TEMPERATURE_ALARM;
            }
            // A cool pack that still shows the over-temperature bit is an alarm, unless low
            // ambient temperature is flagged. For example, Temperature 30 with bit 0x1000 set and
            // BatteryLowTemp true returns OK_LOW_AMBIENT_TEMP (5).
            if (((BatteryData.StatusWord & BATT_STATUS_OVER_TEMP_ALARM) != 0) && (BatteryData.Temperature < 45))
            {
                if (BatteryLowTemp)
                {
                    BattDecode.BatteryTestWriteLog("Battery temperature is (" + BatteryData.Temperature.ToString() +
                                                   " C) below lower limit, and BATT_STATUS_OVER_TEMP_ALARM is set. " +
                                                   "However, Low Ambient Temperature is detected.\n");
                    return (ushort)BatteryTestResults.BATT_TEST_OK_LOW_AMBIENT_TEMP;
                }
                BattDecode.BatteryTestWriteLog("Battery temperature is (" + BatteryData.Temperature.ToString() +
                                               "C) below lower limit, and BATT_STATUS_OVER_TEMP_ALARM is set.\n");
                return (ushort)BatteryTestResults.BATT_TEST_TEMPERATURE_ALARM;
            }

            CellCount = 0;
            // Under 4000 mV the pack is one cell, and the spread check is skipped because it needs
            // CellCount > 1.
            if (BatteryData.DesignVoltage < 4000)
            {
                CellCount = 1;
                CellHighVolt = 0;
                CellLowVolt = 0;
            }
            else if (BatteryData.DesignVoltage < 8000)
            {
                CellCount = 2;
                CellHighVolt = BatteryData.CellVoltage4;
                CellLowVolt = BatteryData.CellVoltage3;
                if (BatteryData.CellVoltage3 > BatteryData.CellVoltage4)
                {
                    CellHighVolt = BatteryData.CellVoltage3;
                    CellLowVolt = BatteryData.CellVoltage4;
                }
            }
            else
            {
                // At 8000 mV and above, cells are counted from their non-zero readings. A zero
                // CellVoltage1 seeds the minimum with 30000, so any real later cell replaces it.
                CellLowVolt = BatteryData.CellVoltage1;
                if (BatteryData.CellVoltage1 == 0)
                {
                    CellLowVolt = 30000;
                }
                else
                {
                    CellCount++;
                }

                // A zero in cell 2 or cell 3 is fatal at once, while a zero in cell 4 only leaves
                // it uncounted, so a three-cell pack gets through.
                if (BatteryData.CellVoltage2 != 0)
                {
                    CellCount++;
                    if (BatteryData.CellVoltage2 < CellLowVolt)
                    {
                        CellLowVolt = BatteryData.CellVoltage2;
                    }
                }
                else
                {
                    BattDecode.BatteryTestWriteLog("Battery CellVoltage2 is 0.\n");
                    return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
                }

                if (BatteryData.CellVoltage3 != 0)
                {
                    CellCount++;
                    if (BatteryData.CellVoltage3 < CellLowVolt)
                    {
                        CellLowVolt = BatteryData.CellVoltage3;
                    }
                }
                else
                {
                    BattDecode.BatteryTestWriteLog("Battery CellVoltage3 is 0.\n");
                    return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
                }

                if (BatteryData.CellVoltage4 != 0)
                {
                    CellCount++;
                    if (BatteryData.CellVoltage4 < CellLowVolt)
                    {
                        CellLowVolt = BatteryData.CellVoltage4;
                    }
                }

                // The maximum is taken over all four readings, including zeros. A zero can never
                // exceed a real cell, so this does not change the result.
                CellHighVolt = BatteryData.CellVoltage1;
                if (BatteryData.CellVoltage2 > CellHighVolt)
                {
                    CellHighVolt = BatteryData.CellVoltage2;
                }
                if (BatteryData.CellVoltage3 > CellHighVolt)
                {
                    CellHighVolt = BatteryData.CellVoltage3;
                }
                if (BatteryData.CellVoltage4 > CellHighVolt)
                {
                    CellHighVolt = BatteryData.CellVoltage4;
                }
            }

            // The ushort operands are promoted to int, so the subtraction cannot wrap. For
            // example, cells 3900, 3850, 3300 and 0 give CellCount 3, low 3300 and high 3900; the
            // difference of 600 exceeds 500, so the result is BAD_CELL (64).
            if ((CellCount > 1) && ((CellHighVolt - CellLowVolt) > 500))
            {
                BattDecode.BatteryTestWriteLog("Battery cell voltage difference is out of range. MaxCellVolt(" + CellHighVolt.ToString() + "mV), " +
                                               "MinCellVolt(" + CellLowVolt.ToString() + "mV)\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
            }

            // A design voltage passes if it lies in 12000-16000, 10800-11670, 7200-7780 or
            // 3600-3890, or equals one of the listed exact values. For example, 9000 matches none
            // of these and returns BAD_DESIGN_VOLTAGE (68).
            if (((BatteryData.DesignVoltage < 12000) || (BatteryData.DesignVoltage > 16000)) &&
               ((BatteryData.DesignVoltage < 10800) || (BatteryData.DesignVoltage > 11670)) &&
               ((BatteryData.DesignVoltage != 10680) && (BatteryData.DesignVoltage != 11550) &&
                 (BatteryData.DesignVoltage != 11580) && (BatteryData.DesignVoltage != 11640)) &&
               ((BatteryData.DesignVoltage < 7200) || (BatteryData.DesignVoltage > 7780)) &&
               ((BatteryData.DesignVoltage != 7120) && (BatteryData.DesignVoltage != 7700) && (BatteryData.DesignVoltage != 7720)) &&
               ((BatteryData.DesignVoltage < 3600) || (BatteryData.DesignVoltage > 3890)) &&
               ((BatteryData.DesignVoltage != 3560) && (BatteryData.DesignVoltage != 3850)))
            {
                BattDecode.BatteryTestWriteLog("Battery DesignVoltage (" + BatteryData.DesignVoltage.ToString() + "mV) is invalid.\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_DESIGN_VOLTAGE;
            }
            // Each design-voltage band requires a fixed cell count. For example, DesignVoltage
            // 15400 with CellVoltage4 reading 0 gives CellCount 3, which returns BAD_CELL here.
            if ((BatteryData.DesignVoltage >= 12000) && (BatteryData.DesignVoltage <= 16000) && (CellCount != 4))
            {
                BattDecode.BatteryTestWriteLog("Battery DesignVoltage (" + BatteryData.DesignVoltage.ToString() + "mV) and " +
                                               "CellCount (" + CellCount.ToString() + "cells) mismatch.\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
            }
            // For example, DesignVoltage 11100 with four non-zero cells gives CellCount 4, not 3,
            // so the result is BAD_CELL.
            if ((BatteryData.DesignVoltage >= 10680) && (BatteryData.DesignVoltage <= 11670) && (CellCount != 3))
            {
                BattDecode.BatteryTestWriteLog("Battery DesignVoltage (" + BatteryData.DesignVoltage.ToString() + "mV) and " +
                                               "CellCount (" + CellCount.ToString() + "cells) mismatch.\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
            }

            if ((BatteryData.DesignVoltage >= 7120) && (BatteryData.DesignVoltage <= 7780) && (CellCount != 2))
            {
                BattDecode.BatteryTestWriteLog("Battery DesignVoltage (" + BatteryData.DesignVoltage.ToString() + "mV) and" +
                                               " CellCount (" + CellCount.ToString() + "cells) mismatch.\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
            }
            if ((BatteryData.DesignVoltage >= 3560) && (BatteryData.DesignVoltage <= 3890) && (CellCount != 1))
            {
                BattDecode.BatteryTestWriteLog("Battery DesignVoltage (" + BatteryData.DesignVoltage.ToString() + "mV) and" +
                                               " CellCount (" + CellCount.ToString() + "cells) mismatch.\n");
                return (ushort)BatteryTestResults.BATT_TEST_BAD_CELL;
            }

            // The charge checks run only on request, and in the same order as in
            // HpBatteryChargeTestLogic: blown fuse, then the BatteryChargeState faults, then not
            // charging.
            if (ChargeTest)
            {
                ushort chargeState;
                // The fuse check needs no current, the terminate-charge alarm set and fully
                // charged clear (see BATT_STATUS_CHARGING_FUSE).
                if ((BatteryData.Current == 0) && ((BatteryData.StatusWord & BATT_STATUS_CHARGING_FUSE) == BATT_STATUS_TERMINATE_CHARGE_ALARM))
                {
                    BattDecode.BatteryTestWriteLog("Battery fuse may be blown.\n");
                    return (ushort)BatteryTestResults.BATT_TEST_BLOWN_FUSE;
                }
                chargeState = BatteryChargeState(BatteryData.DesignVoltage, BatteryData.Voltage, BatteryData.Current);
                if (chargeState == (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE)
                {
                    BattDecode.BatteryTestWriteLog("Battery trickle charge current is over upper limit. (DesignVoltage" + BatteryData.DesignVoltage.ToString() + "mV, Voltage " + BatteryData.Voltage.ToString() + " mV, Current " + BatteryData.Current.ToString() + " mA.)\n");
                    return chargeState;
                }
                if (chargeState == (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC)
                {
                    BattDecode.BatteryTestWriteLog("Battery Voltage (" + BatteryData.Voltage.ToString() + "mV) is over upper limit. (DesignVoltage " + BatteryData.DesignVoltage.ToString() + "mV).\n");
                    return chargeState;
                }
                // A pack that reports discharging and is not full, with Current under 10000 mA,
                // counts as not charging. For example, Current 2000 with StatusWord 0x0040 returns
                // NOT_CHARGING (69).
                if ((BatteryData.Current < 10000) && ((BatteryData.StatusWord & BATT_STATUS_DISCHARGING) != 0) && ((BatteryData.StatusWord & BATT_STATUS_FULLY_CHARGED) == 0))
                {
                    BattDecode.BatteryTestWriteLog("Battery charging current (" + BatteryData.Current.ToString() + "mA) is too small.\n");
                    return (ushort)BatteryTestResults.BATT_TEST_NOT_CHARGING;
                }
            }

            // The arithmetic is done in int, so 65535 * 11 does not overflow. A full-charge
            // capacity above 110% of design is treated as corrupt. For example, 4500 against 4000
            // gives 45000 > 44000, which is corrupt, while 4400 gives 44000, which is not greater
            // and passes.
            if ((BatteryData.FullChargeCapacity * 10) > (BatteryData.DesignCapacity * 11))
            {
                BattDecode.BatteryTestWriteLog("Battery capacity may be corrupted. (FullChargeCapacity " + BatteryData.FullChargeCapacity.ToString() + "mAH, DesignCapacity " + BatteryData.DesignCapacity.ToString() + "mAH.)\n");
                return (ushort)BatteryTestResults.BATT_TEST_CORRUPT_CAPACITY;
            }

            // Each of the calibration, weak, very-weak and good blocks tests the qualifiers in the
            // same order: low ambient temperature, low voltage disable, no AC, no charging with
            // several batteries, temperature, deep discharge. The first two replace the band with
            // a shared code (5 or 73) instead of a band-specific one.
            if (BatteryData.MaxError > 5)
            {
                if (BatteryLowTemp)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but Low Ambient Temperature is detected. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_OK_LOW_AMBIENT_TEMP;
                }
                else if (LowVoltageDisable)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but Low Voltage Disable is detected. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_LOW_VOLTAGE_DISABLE;
                }
                else if (!ACPowerOn)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but AC adapter is absent. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_CALIBRATE_NO_AC;
                }
                else if (!BatteryCharge && BatteryCount > 1)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but charging is unsupported in current system. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_CALIBRATE_MULTI_BATTERY;
                }
                else if (!TempCharge)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but battery temperature abnormal was detected. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_CALIBRATE_TEMP;
                }
                else if (DeepDischarge)
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed; but deep discharge was detected. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_CALIBRATE_DEEP_DISCHARGE;
                }
                else
                {
                    BattDecode.BatteryTestWriteLog("Battery calibration is needed. (MaxError " + BatteryData.MaxError.ToString() + ")\n");
                    return (ushort)BatteryTestResults.BATT_TEST_CALIBRATE;
                }
            }
            // The level bands are 25-49% weak, below 25% very weak, and 50% or more good.
            // ChargeCapacity is unsigned, so no value escapes all three.
            if ((ChargeCapacity >= 25) && (ChargeCapacity < 50))
            {
                if (BatteryLowTemp)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but Low Ambient Temperature is detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_OK_LOW_AMBIENT_TEMP;
                }
                else if (LowVoltageDisable)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but Low Voltage Disable is detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_LOW_VOLTAGE_DISABLE;
                }
                else if (!ACPowerOn)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but AC adapter is absent. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_WEAK_NO_AC;
                }
                else if (!BatteryCharge && BatteryCount > 1)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but charging is unsupported in current system. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_WEAK_MULTI_BATTERY;
                }
                else if (!TempCharge)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but battery temperature abnormal was detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_WEAK_TEMP;
                }
                else if (DeepDischarge)
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging; but deep discharge was detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_WEAK_DEEP_DISCHARGE;
                }
                else
                {
                    BattDecode.BatteryTestWriteLog("Battery is weak and needs charging. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_WEAK;
                }
            }
            if (ChargeCapacity < 25)
            {
                if (BatteryLowTemp)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but Low Ambient Temperature is detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_OK_LOW_AMBIENT_TEMP;
                }
                else if (LowVoltageDisable)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but Low Voltage Disable is detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_LOW_VOLTAGE_DISABLE;
                }
                else if (!ACPowerOn)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but AC adapter is absent. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_VERY_WEAK_NO_AC;
                }
                else if (!BatteryCharge && BatteryCount > 1)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but charging is unsupported in current system. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_VERY_WEAK_MULTI_BATTERY;
                }
                else if (!TempCharge)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but battery temperature abnormal was detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_VERY_WEAK_TEMP;
                }
                else if (DeepDischarge)
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging; but deep discharge was detected. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_VERY_WEAK_DEEP_DISCHARGE;
                }
                else
                {
                    BattDecode.BatteryTestWriteLog("Battery is very weak and needs charging. (Current Capacity " + ChargeCapacity.ToString() + "%)\n");
                    return (ushort)BatteryTestResults.BATT_TEST_VERY_WEAK;
                }
            }

            // Reached only when every fault check has passed and ChargeCapacity is at least 50.
            // The qualifiers still pick among the pass codes 0-5, or 73.
            if (BatteryLowTemp)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but Low Ambient Temperature is detected.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK_LOW_AMBIENT_TEMP;
            }
            else if (LowVoltageDisable)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but Low Voltage Disable is detected.\n");
                return (ushort)BatteryTestResults.BATT_TEST_LOW_VOLTAGE_DISABLE;
            }
            else if (!ACPowerOn)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but AC adapter is absent.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK_NO_AC;
            }
            else if (!BatteryCharge && BatteryCount > 1)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but charging is unsupported in current system.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK_MULTI_BATTERY;
            }
            else if (!TempCharge)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but battery temperature abnormal was detected.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK_TEMP;
            }
            else if (DeepDischarge)
            {
                BattDecode.BatteryTestWriteLog("Battery state is good; but deep discharge was detected.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK_DEEP_DISCHARGE;
            }
            else
            {
                BattDecode.BatteryTestWriteLog("Battery state is good.\n");
                return (ushort)BatteryTestResults.BATT_TEST_OK;
            }
        }

        /// <summary>
        /// Applies only the charge checks, as a single if/else chain that yields one code, and
        /// reports BATT_TEST_OK when they all pass.
        /// </summary>
        public ushort HpBatteryChargeTestLogic(BatteryInfo BatteryData, bool ACPowerOn,
                                                      ushort ChargeCapacity,
                                                      bool ChargeTest, bool BatteryCharge, bool TempCharge,
                                                      bool DeepDischarge, bool FullCharge,ushort BatteryCount)
        {
            // When ChargeTest is false nothing is checked, and this 0xFF is returned. It is not
            // one of the enum's values.
            ushort errCode = 0xFF;

            BatteryTestDecode BattDecode = new BatteryTestDecode();

            if (ChargeTest)
            {
                // This is computed before the fuse test but only consulted after it, so a blown
                // fuse still takes precedence over the voltage faults.
                ushort chargeState = BatteryChargeState(BatteryData.DesignVoltage, BatteryData.Voltage, BatteryData.Current);

                // The fuse test is the same as in HpBatteryFunctionalTestLogic: no current, with
                // the terminate-charge alarm set and fully charged clear.
                if ((BatteryData.Current == 0) && ((BatteryData.StatusWord & BATT_STATUS_CHARGING_FUSE) == BATT_STATUS_TERMINATE_CHARGE_ALARM))
                {
                    BattDecode.BatteryTestWriteLog("Battery fuse may be blown.\n");
                    errCode = (ushort)BatteryTestResults.BATT_TEST_BLOWN_FUSE;
                }
                else if (chargeState == (ushort)BatteryTestResults.BATT_TEST_TRICKLE_OVERCHARGE)
                {
                    BattDecode.BatteryTestWriteLog("Battery trickle charge current is over upper limit. (DesignVoltage" + BatteryData.DesignVoltage.ToString() + "mV, Voltage " + BatteryData.Voltage.ToString() + " mV, Current " + BatteryData.Current.ToString() + " mA.)\n");
                    errCode = chargeState;
                }
                else if (chargeState == (ushort)BatteryTestResults.BATT_TEST_VOLTAGE_OUT_OF_SPEC)
                {
                    BattDecode.BatteryTestWriteLog("Battery Voltage (" + BatteryData.Voltage.ToString() + "mV) is over upper limit. (DesignVoltage " + BatteryData.DesignVoltage.ToString() + "mV).\n");
                    errCode = chargeState;
                }
                else if ((BatteryData.Current < 10000) && ((BatteryData.StatusWord & BATT_STATUS_DISCHARGING) != 0) && ((BatteryData.StatusWord & BATT_STATUS_FULLY_CHARGED) == 0))
                {
                    BattDecode.BatteryTestWriteLog("Battery charging current (" + BatteryData.Current.ToString() + "mA) is too small.\n");
                    errCode = (ushort)BatteryTestResults.BATT_TEST_NOT_CHARGING;
                }
                else
                {
                    // Every charge check has passed here, so the result is 0.
                    BattDecode.BatteryTestWriteLog("Battery Charge is good.\n");
                    errCode = (ushort)BatteryTestResults.BATT_TEST_OK;
                }
            }
            return errCode;
        }

    }

    
}
