// Stand-in for the Unity engine: the Java bridge; the few device members src/ reads answer from this machine, other calls do nothing and return defaults.
using System;
using System.IO;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		private readonly string className;
		private object value;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		private T Answer<T>(string member)
		{
			object answer;
			switch (className + "." + member)
			{
				case "com.unity3d.player.UnityPlayer.currentActivity": answer = new AndroidJavaObject("android.app.Activity"); break;
				case "android.app.Activity.getContentResolver": answer = new AndroidJavaObject("android.content.ContentResolver"); break;
				case "android.provider.Settings$Secure.ANDROID_ID": answer = "android_id"; break;
				case "android.provider.Settings$Secure.getString": answer = SystemInfo.deviceUniqueIdentifier; break;
				case "android.os.Environment.getExternalStorageDirectory": answer = new AndroidJavaObject("java.io.File") { value = Path.Combine(Application.persistentDataPath, "external") }; break;
				case "java.io.File.getAbsolutePath": answer = value; break;
				// The device's year class from its core count, as the year-class library ranks cores.
				case "com.facebook.device.yearclass.YearClass.get": answer = Environment.ProcessorCount <= 1 ? 2008 : Environment.ProcessorCount <= 3 ? 2011 : 2012; break;
				// The audio routing plugin: one instance, and the speakers as the route.
				case "net.mellevel.audio.routing.Routing.instance": answer = new AndroidJavaObject("net.mellevel.audio.routing.Routing"); break;
				case "net.mellevel.audio.routing.Routing.getRoute": answer = "Speakers"; break;
				default: answer = null; break;
			}
			return answer is T t ? t : default(T);
		}

		public void Call(string methodName, params object[] args) { }

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(methodName);
		}

		public void CallStatic(string methodName, params object[] args) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(methodName);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Answer<FieldType>(fieldName);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }
	}
}
