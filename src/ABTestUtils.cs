/*
 * Stores one A/B test group for the whole process in a secure persistent integer, where 0 means no
 * group is stored and any other value is the group index plus one. InitializeTestUtils reads that
 * integer. When it is 0, the user is put in group A and 1 is stored. Otherwise the stored value
 * minus one becomes the current group. Instance is created on first access.
 */
using UnityEngine;
using Peldevio.Persistence;

public class ABTestUtils
{
    public enum TestGroup
    {
        A = 0,
        B
    }

    private TestGroup _currentTestGroup;
    private bool _testGroupInitialized = false;

    public TestGroup CurrentTestGroup
    {
        get
        {
            return _currentTestGroup;
        }
    }

    private static ABTestUtils _instance;
    public static ABTestUtils Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ABTestUtils();
            }
            return _instance;
        }
    }

    public void InitializeTestUtils(bool newUser)
    {
        var intValue = currentTestGroupValue.Value;
        if (intValue == 0)
        {
            // test group hasn't been initialized yet
            AssignBaseGroup();
        }
        else
        {
            // A stored 2 becomes (TestGroup)2 - 1, which is B, and a stored 1 becomes A.
            _currentTestGroup = (TestGroup)intValue - 1;
        }
    }

    private void AssignTestGroup()
    {
        // The integer overload of Random.Range excludes its upper bound, so the result is 0 or 1,
        // matching A or B.
        var randomResult = Random.Range(0, 2);
        Debug.Log("Test group random result: " + randomResult);
        _currentTestGroup = (TestGroup)randomResult;
        Debug.Log("Test group assigned as: " + _currentTestGroup);
        SetupTestGroup(_currentTestGroup);
        // Saved as the index plus one so that 0 keeps meaning that no group has been stored.
        currentTestGroupValue.Value = randomResult + 1;
    }

    private void SetupTestGroup(TestGroup testGroup)
    {
        switch (testGroup)
        {
            case TestGroup.B:
                // Group A leaves the trial play count as it is, because the switch only changes it
                // for B.
                AccessManager.TrialSongPlays = 15;
                break;
        }
    }

    private static string currentTestName = "Song Play Trial";
    private static string analyticsTestGroupKey = "Test Group";

    static SecurePersistentValue<int> currentTestGroupValue = new SecurePersistentValue<int>("song_play_trial_test_group");

    private void AssignBaseGroup()
    {
        currentTestGroupValue.Value = 1;
        _currentTestGroup = TestGroup.A;
    }

    public void ClearABTestGroup()
    {
        // After this reset, the next InitializeTestUtils call stores group A again.
        currentTestGroupValue.Value = 0;
    }
}
