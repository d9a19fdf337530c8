/*
 * Names four operations numbered 1 to 4; the default value 0 matches none of them.
 */
using Dapper;
using System.Data.SQLite;
using FastDeepCloner;

namespace ZenviTo.SQLLite
{
    /// <summary>
    /// 操作対象となるテーブル
    /// </summary>
    public enum DBop
    {
        no = 1,
        Add = 2,
        Update = 3,
        Del = 4
    }
}
