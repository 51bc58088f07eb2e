namespace BelviLix.Plugins.Common
{
    /// <summary>
    /// Product behaviours written into the product data as their integer values.
    /// </summary>
    public enum Behavior
    {
        ShuntValveConfTypeDisabledInPP,
        ShuntValveKVValuesDisabledInPP,
        ShuntSizingFlowDisabledInPP,
        ShuntTempDiffDisabledinPP
    }
}
