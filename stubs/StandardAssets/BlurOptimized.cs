// Stand-in for Unity Standard Assets (UnityStandardAssets.ImageEffects.BlurOptimized): a component with its fields, no rendering.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
	}

	public class BlurOptimized : PostEffectsBase
	{
		public float blurSize = 3.0f;
	}
}
