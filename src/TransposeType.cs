// Order matters: TransposingButton indexes its choices by (int) value, Up first.
public enum TransposeType
{
	TransposedUp,
	Normal,
	TransposedDown
}
