using System;

/// <summary>
/// The values of the settings' "environment".
/// </summary>
public enum Environment
{
    Development,
    Staging,
    Production
}

public static class EnumHelper
{
    public static Environment ParseEnvironment(string environment)
    {
        return (Environment)Enum.Parse(typeof(Environment), environment, true);
    }
}
