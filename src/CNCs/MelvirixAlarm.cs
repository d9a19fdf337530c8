/*
 * Builds a lookup from four-digit upper-case hex text to a name: "0000" gives 成功, and each member
 * of COMM, FILE, EZ_ERR and OPE_ERR is keyed by its value.
 */
using System;
using System.Collections.Generic;

namespace ZenviTo.CNCs
{
    /// <summary>
    /// 回傳代碼說明，以 RetrunCode.ToString("X4") 查詢
    /// </summary>
    public class MelvirixAlarm
    {
        public Dictionary<string, string> RetrunCode { get; } = new Dictionary<string, string>();

        public MelvirixAlarm()
        {
            RetrunCode["0000"] = "成功";
            foreach (Type type in new[] { typeof(COMM), typeof(FILE), typeof(EZ_ERR), typeof(OPE_ERR) })
            {
                foreach (object value in Enum.GetValues(type))
                {
                    // The unchecked cast keeps the bit pattern, and X4 pads short values, so 26
                    // gives "001A". A later enum with the same code replaces the earlier name.
                    RetrunCode[unchecked((int)Convert.ToUInt32(value)).ToString("X4")] = Enum.GetName(type, value);
                }
            }
        }
    }
}
