/*
 * A MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace GALDEVIO.Localization
{
	public class SubtitlesLocalizationController : MonoBehaviour
	{
	}
}
