/// <summary>
/// Holds a fixed set of UI label strings, each read from ResourceStrings2 by its own numeric key.
/// DefaultTitle is a mutable static field filled once when the class is initialized, and any
/// assignment to it changes the value for all later readers. Each Get method fetches its string
/// again on every call.
/// </summary>
internal static class LabelCatalog
{
    public static string DefaultTitle = ResourceStrings2.awt(1517526289);

    public static string GetCaption()
    {
        return ResourceStrings2.awt(1517526323);
    }

    public static string GetHint()
    {
        return ResourceStrings2.awt(1517526314);
    }

    public static string GetPrompt()
    {
        return ResourceStrings2.awt(1517526365);
    }

    public static string GetWarning()
    {
        return ResourceStrings2.awt(1517526385);
    }

    public static string GetErrorText()
    {
        return ResourceStrings2.awt(1517526430);
    }

    public static string GetInfoText()
    {
        return ResourceStrings2.awt(1517526450);
    }

    public static string GetSuccessText()
    {
        return ResourceStrings2.awt(1517526484);
    }

    public static string GetFailureText()
    {
        return ResourceStrings2.awt(1517526518);
    }

    public static string GetTooltip()
    {
        return ResourceStrings2.awt(1517526503);
    }

    public static string GetFallbackText()
    {
        return ResourceStrings2.awt(1517526044);
    }
}
