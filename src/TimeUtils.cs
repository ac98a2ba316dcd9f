/*
 * Converts between Unix timestamps in seconds, held as doubles or strings, and DateTime values,
 * and compares timestamps with the current time. Timestamps are counted from the UTC epoch, while
 * the DateTime results come back in local time.
 */
using System;

public static class TimeUtils
{
    public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);

        // Fractional seconds are kept: 90.5 gives the epoch plus 90.5 seconds, which is then
        // shifted into the device's time zone.
        dtDateTime = dtDateTime.AddSeconds( unixTimeStamp ).ToLocalTime();
        return dtDateTime;
    }

    public static double DateTimeToUnixTimeStamp(DateTime dateTime)
    {
        // ToUniversalTime treats an unspecified kind as local, so local and UTC inputs for the
        // same instant give the same timestamp.
        dateTime = dateTime.ToUniversalTime();

        TimeSpan t = dateTime - new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        double secondsSinceEpoch = t.TotalSeconds;
        return secondsSinceEpoch;
    }

	public static string DateTimeToUnixTimestampString(DateTime dateTime)
	{
		double unix = DateTimeToUnixTimeStamp(dateTime);
		return DoubleToString(unix);
	}

	public static DateTime StringTimestampToDateTime(string timestampString)
	{
		double unix = StringToDouble(timestampString);
		return UnixTimeStampToDateTime(unix);
	}

    public static bool IsEarlierThanNow(double unixTimestamp)
    {
        System.DateTime dt = System.DateTime.Now;
        // Now goes through the same conversion as stored timestamps, so the comparison does not
        // depend on the local time zone.
        double now = DateTimeToUnixTimeStamp(dt);

        return unixTimestamp < now;
    }

    public static bool IsLaterThanNow(double unixTimestamp)
    {
        System.DateTime dt = System.DateTime.Now;
        double now = DateTimeToUnixTimeStamp(dt);
        return unixTimestamp > now;
    }

	public static double StringToDouble(string doubleString)
	{
		// Null or empty text yields 0, so StringTimestampToDateTime maps it to the epoch in local
		// time. Any other non-numeric text makes double.Parse throw, and parsing follows the
		// current culture.
		if(string.IsNullOrEmpty(doubleString)){return 0;}
		return double.Parse(doubleString);
	}

	public static string DoubleToString(double number)
	{
		// The round-trip format writes enough digits for StringToDouble to read back the same
		// value.
		return number.ToString("R");
	}
}
