/// <summary>
/// Empty class with no members and no base beyond object.
/// </summary>
public class BasicObject {}
