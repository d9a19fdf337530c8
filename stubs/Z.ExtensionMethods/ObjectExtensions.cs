// Stand-in for the Z.ExtensionMethods package (not served here): only the conversions the
// program calls. They live in the global namespace because the callers have no using for them.
using System;

public static class ObjectExtensions
{
    public static int ToInt32OrDefault(this object @this, int defaultValue = 0)
    {
        try
        {
            return Convert.ToInt32(@this);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static short ToInt16OrDefault(this object @this, short defaultValue = 0)
    {
        try
        {
            return Convert.ToInt16(@this);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }

    public static short ToShort(this object @this)
    {
        return Convert.ToInt16(@this);
    }

    public static bool ToBoolean(this object @this)
    {
        return Convert.ToBoolean(@this);
    }
}
