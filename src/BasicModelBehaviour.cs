/// <summary>
/// Abstract base for model components that adds nothing to BasicBehaviour.
/// </summary>
public abstract class BasicModelBehaviour : BasicBehaviour {}
