/*
 * An empty Unity component with no fields or behavior.
 */
using BrivaVik;
using UnityEngine;
using UnityEngine.UI;

namespace BrivaVik
{
	public class ActivityView : MonoBehaviour
	{
		/// <summary>
		/// Constructor performs no setup.
		/// </summary>
		public ActivityView ()
		{
		}
	}
}
