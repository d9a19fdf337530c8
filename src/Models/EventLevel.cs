/*
 * Numbers four log event levels from 1 to 4, so the default value 0 matches no named level.
 */
using ZenviTo.CNCs;
using NLog.Time;
using System.Timers;
using System.Windows;
using System.Windows.Media.Animation;

namespace ZenviTo.Models
{
    /// <summary>
    /// ログレベル
    /// </summary>
    public enum EventLevel
    {
        info = 1,
        success = 2,
        alert = 3,
        error = 4
    }
}
