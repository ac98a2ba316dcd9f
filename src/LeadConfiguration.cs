/// <summary>
/// The melody instrument: none, or one of the session's lead instruments (1-based).
/// </summary>
public enum LeadConfiguration {
	None,
	Lead1,
	Lead2,
	Lead3,
	Lead4
}
