/*
 * Controller with fixed multipliers whose Update and Dispose do nothing, so its pose changes only
 * when set from outside.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
	public class GhostController : ControllerSystem
	{
		public GhostController()
		{
			RotationMultiplyer = 16f;
			BrakeMultiplyer    = 120F;
		}

		public override void Dispose()
		{
		}

		public override void Update()
		{
		}
	}
}
