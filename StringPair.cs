/// <summary>
/// Holds two mutable strings; both stay null until set.
/// </summary>
internal class StringPair
{
    private string first;
    private string second;

    public string GetFirst()
    {
        return first;
    }

    public void SetFirst(string value)
    {
        first = value;
    }

    public string GetSecond()
    {
        return second;
    }

    public void SetSecond(string value)
    {
        second = value;
    }
}
