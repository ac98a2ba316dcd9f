/*
 * Exception types that each carry one public field naming the activity, activity type, type id or
 * progress step involved; the generic variant fills its type from T.
 */
using System;

using Peldevio.Activity;

namespace Peldevio
{
	public class IncompatibleActivityException : Exception
	{
		public IActivity activity;
	}

	public class IncompatibleActivityTypeException : Exception
	{
		public Type type;
	}

	public class IncompatibleActivityTypeException<T> : Exception where T : IActivity
	{
		public Type type = typeof (T);
	}

	public class IncompatibleActivityTypeIdException : Exception
	{
		public string id;
	}

	public class IncompatibleStepException : Exception
	{
		public IProgressSchemeStep step;
	}

	public class InvalidStepTypeException : Exception
	{
		public Type type;
	}
}
