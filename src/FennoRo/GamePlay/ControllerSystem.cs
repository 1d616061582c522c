/*
 * Abstract base for input controllers that expose a two-axis pose (x for rotation, y for brake)
 * and multipliers that subclasses set. New controllers start enabled, and each subclass supplies
 * Update and Dispose.
 */
using UnityEngine;

namespace FennoRo.GamePlay
{
	public abstract class ControllerSystem : System.IDisposable
	{
		/// <summary>
		/// Units per second for easing a released brake axis back to zero; GyroController subtracts
		/// this times Time.deltaTime each frame.
		/// </summary>
		protected const float ReleaseEaseSpeed = 5f;

		public float RotationMultiplyer { get; protected set; }
		public float BrakeMultiplyer    { get; protected set; }

		///<summary> 
		///  X: Rotation control
		///  Y: Brake control 
		///</summary>
		public virtual Vector2 PoseInfo { get; set; }
		public virtual bool    Enabled  { get; set; }
        public bool            FreezeController { get; set; }

        public ControllerSystem()
		{
			Enabled = true;
		}

		public abstract void Dispose();
		public abstract void Update();
	}
}
