/*
 * Instantiates the configured remoting prefab as a child of this object when it awakes. On start
 * it schedules Begin with a zero-second Invoke instead of calling it directly. Begin starts
 * UnityThread and then RemotingManager, in that order.
 */
using Peldevio.Utility;
using UnityEngine;
using UnityEngine.Networking;

namespace Peldevio.Remoting.Utility
{
	/// <summary>
	/// Behaviour for initializing remoting.
	/// </summary>
	public class RemotingInitializer : SingletonBehaviour<RemotingInitializer>
	{
		[SerializeField]
        [Tooltip("Prefab containing a remoting manager to be instanciated.")]
        private GameObject remotingPrefab;

        private static GameObject remotingManager = null;
        
        protected override void OnAwake()
        {
            remotingManager = Instantiate(remotingPrefab, this.transform);
            // Unity appends "(Clone)" to instantiated names, so the prefab's name is restored
            // here.
            remotingManager.name = this.remotingPrefab.name;
        }

        protected override void OnStart()
        {
            Invoke("Begin", 0f);
        }
        
        private void Begin()
        {
            UnityThread.Begin(true);
            RemotingManager.Begin();
        }
	}
}
