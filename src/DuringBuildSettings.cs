using System;

using UnityEngine;

/***
 * This class acts as an interface for the 'during build'
 * settings asset. It's main purpose is to provide the
 * various BuildScripts with compile-time info from
 * the settings asset. 
 * 
 * A static instance of the asset is accessible from this class
 * which allows us to refer to settings from other classes (not
 * only BuildSettings classes).
 * 
 */
public class DuringBuildSettings : MonoBehaviour 
{
	[Header("Version Control")]
	public int androidBuildVersion;
	public string iOSBuildVersion;
	
	[Header ("Backup Assets")]
	public string[] foldersToBackup;

	[Header ("Configure Player")]
	public UnityEngine.Object[] scenesToInclude;
	public string[] assetBundlesToInclude;
	public string[] pluginsToDeactivate;

	[Header ("Configure Splash")]
	public string splashXibPath;
	public string splashAssetsFolder;

	[Header ("Tidy Resources / StreamingAssets")]
	public string[] fretboardsToInclude;
	public string[] foldersToDelete;
	public string[] filesToDelete;

	[Header ("Configure postprocessing build for XCode")]
	public string[] associatedDomains;
	public bool inAppPurchases, pushNotifications, remoteNotifications, iCloud;

	// the asset which holds setting values required by build scripts.
	// this is set to the instance in AppSettings
	internal static DuringBuildSettings _instance;
	
	public static DuringBuildSettings Instance()
	{	
		if(_instance == null){
			_instance = GameObject.Find("/Managers/AppSettings").GetComponent<DuringBuildSettings>();
		}
		return _instance;
	}

}
