/*
 * Inspector-set title and icon object that a view points to as its navigation configuration.
 */
using UnityEngine;

namespace Peldevio
{
	public class BasicNavigationConfigurationForView : BasicBehaviour
	{
		[SerializeField] public string Title;
		[SerializeField] public GameObject Icon;
	}
}
