/*
 * ScriptableObject asset holding three A/B test definitions, exposed read-only and read by AbTest
 * in order Test1 to Test3.
 */
using UnityEngine;

public class AbTestConfig : ScriptableObject
{
    [SerializeField]
    private AbTest.Test test1;
    [SerializeField]
    private AbTest.Test test2;
    [SerializeField]
    private AbTest.Test test3;

    public AbTest.Test Test1 => test1;
    public AbTest.Test Test2 => test2;
    public AbTest.Test Test3 => test3;
}
