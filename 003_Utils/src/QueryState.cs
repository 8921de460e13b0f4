using System;

/// <summary>
/// One stage of a Query funnel: its name, sent once, and the condition that fulfils it.
/// </summary>
public class QueryState
{
    public string name;
    public Func<bool> condition;

    public QueryState(string name, Func<bool> condition)
    {
        this.name = name;
        this.condition = condition;
    }
}
