/*
 * A welcome or offer screen made by IntroModel; Initialize tells whether it was shown.
 */
public interface IIntroScreen
{
    bool Initialize(IntroModel introModel);
}
