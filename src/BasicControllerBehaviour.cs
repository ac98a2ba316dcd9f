/// <summary>
/// Abstract controller base that derives from View and adds nothing.
/// </summary>
public abstract class BasicControllerBehaviour : View {}
