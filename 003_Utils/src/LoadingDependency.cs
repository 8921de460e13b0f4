/*
 * Refers to a loading step by the type-derived name that ResourceManager registers.
 */
using System;

public class LoadingDependency
{
    public string name;
    public LoadingDependency(Type type)
    {
        this.name = type.ToString();
    }
}
