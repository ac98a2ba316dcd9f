/*
 * Base for activity-performing controllers that hold overridable access and unlocked flags.
 */
using UnityEngine;
using Peldevio.Activity;
using Peldevio.Remoting.Utility;
using Peldevio.Remoting.Persistence;

namespace Peldevio
{
	public abstract class BasicActivityPerformerController : BasicControllerBehaviour
	{
		public virtual bool Access { get; set; }
		public virtual bool Unlocked { get; set; }
	}
}
