public enum Genre
{
	Pop,
	Country,
	Rock,
	Christian,
	Children,
	Other
}
