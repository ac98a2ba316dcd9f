/*
 * State of the first-run tutorial. Whether onboarding was ever completed is kept in PlayerPrefs
 * ("HasAlreadyBeenOnBoarded", also read directly by the onboarding screens); the phase and the
 * skip flags last for this run only.
 */
using UnityEngine;

public static class Onboard
{
    private const string HasAlreadyBeenOnBoardedKey = "HasAlreadyBeenOnBoarded";
    private const string HasCompletedBoardingSongKey = "HasCompletedBoardingSong";

    public static bool skippedTutorial;
    public static bool skippedChordByChord;
    public static int chordsToPlayPhase = 1;
    public static bool isBoarding;
    public static bool isBoardingSong;

    public static bool HasAlreadyOnboarded
    {
        get { return PlayerPrefs.GetInt(HasAlreadyBeenOnBoardedKey, 0) == 1; }
    }

    public static bool IsOnboardingCompleted
    {
        get { return PlayerPrefs.GetInt(HasCompletedBoardingSongKey, 0) == 1; }
    }

    public static void MarkIsBoarding()
    {
        isBoarding = true;
        isBoardingSong = true;
        chordsToPlayPhase = 1;
    }

    public static void MarkBoardingComplete()
    {
        isBoarding = false;
        isBoardingSong = false;
        PlayerPrefs.SetInt(HasAlreadyBeenOnBoardedKey, 1);
        PlayerPrefs.Save();
    }

    public static void MarkBoardingSongComplete()
    {
        isBoardingSong = false;
        PlayerPrefs.SetInt(HasCompletedBoardingSongKey, 1);
        PlayerPrefs.Save();
    }

    public static void Reset()
    {
        skippedTutorial = false;
        skippedChordByChord = false;
        chordsToPlayPhase = 1;
        isBoarding = false;
        isBoardingSong = false;
        PlayerPrefs.DeleteKey(HasAlreadyBeenOnBoardedKey);
        PlayerPrefs.DeleteKey(HasCompletedBoardingSongKey);
    }
}
