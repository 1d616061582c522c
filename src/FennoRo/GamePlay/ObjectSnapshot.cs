using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace FennoRo.GamePlay
{
	/// <summary>
	/// An snapshot of a game object at a certain time.
	/// </summary>
	public class ObjectSnapshot
	{
		public ObjectSnapshot(int extraSize)
		{
			Extra = new List<object>(extraSize);
		}

		public ObjectSnapshot(float time, Transform objectTransform, int extraSize)
			: this(extraSize)
		{
			Time = time;
			Transform = objectTransform;
		}

		public ObjectSnapshot(Hashtable hashtable)
			: this(0)
		{
			// Fields read before a failing entry keep their values; the rest stay at defaults and
			// the error is only logged.
			try
			{
				if (hashtable.ContainsKey("time"))
				{
					// float.Parse uses the current culture, so values written with "F4" must be
					// read under a culture with the same decimal separator.
					Time = float.Parse(hashtable["time"].ToString());
				}

				Position = GetVector2(hashtable, "position");
				PoseInfo = GetVector2(hashtable, "pose_info");

				if (hashtable.ContainsKey("z_rotation"))
				{
					ZRotation = float.Parse(hashtable["z_rotation"].ToString());
				}

				if (hashtable.ContainsKey("velocities"))
				{
					var array = hashtable["velocities"] as ArrayList;
					if (array != null)
					{
						Velocities = new List<Vector2>(array.Count);
						// Each element must be a Hashtable with "x" and "y"; any other element
						// type throws and stops reading here.
						foreach (Hashtable velocityHashtable in array)
						{
							float x = float.Parse(velocityHashtable["x"].ToString());
							float y = float.Parse(velocityHashtable["y"].ToString());

							Velocities.Add(new Vector2(x, y));
						}
					}
				}

				if (hashtable.ContainsKey("angular_velocities"))
				{
					var array = hashtable["angular_velocities"] as ArrayList;
					if (array != null)
					{
						AngularVelocities = new List<float>(array.Count);
						// Elements must be strings, matching how GetHashtable writes them; a boxed
						// number throws.
						foreach (string angularVelocity in array)
						{
							AngularVelocities.Add(float.Parse(angularVelocity));
						}
					}
				}

				if (hashtable.ContainsKey("extra_lerpings"))
				{
					var array = hashtable["extra_lerpings"] as ArrayList;
					if (array != null)
					{
						ExtraLerpingValues = new List<Vector3>(array.Count);
						foreach (Hashtable vector3Hashtable in array)
						{
							float x = float.Parse(vector3Hashtable["x"].ToString());
							float y = float.Parse(vector3Hashtable["y"].ToString());
							float z = float.Parse(vector3Hashtable["z"].ToString());

							ExtraLerpingValues.Add(new Vector3(x, y, z));
						}
					}
				}

				if (hashtable.ContainsKey("extra"))
				{
					var array = hashtable["extra"] as ArrayList;
					if (array != null)
					{
						// Copied as-is; element types are whatever the table held.
						Extra = new List<object>(array.ToArray());
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Could not read data from hastable: " + Environment.NewLine + exception);
			}
		}

		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <value>The time.</value>
		public float Time { get; set; }
		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <value>The position.</value>
		public Vector2? Position { get; set; }

		/// <summary>
		/// Gets the pose info.
		/// </summary>
		/// <value>The pose info.</value>
		public Vector2? PoseInfo { get; set; }
		/// <summary>
		/// Gets or sets the Z rotation.
		/// </summary>
		/// <value>The Z rotation.</value>
		public float? ZRotation { get; set; }
		/// <summary>
		/// Gets or sets the angular velocities.
		/// </summary>
		/// <value>The angular velocities.</value>
		public List<float> AngularVelocities { get; set; }
		/// <summary>
		/// Gets or sets the velocities.
		/// </summary>
		/// <value>The velocities.</value>
		public List<Vector2> Velocities { get; set; }
		/// <summary>
		/// Gets or sets the animation lerping values.
		/// </summary>
		/// <value>The animation lerping values.</value>
		public List<Vector3> ExtraLerpingValues { get; set; }
		/// <summary>
		/// Gets or sets the extra.
		/// </summary>
		/// <value>The extra.</value>
		public List<object> Extra { get; set; }

		/// <summary>
		/// Sets the transform.
		/// </summary>
		/// <value>The transform.</value>
		public Transform Transform
		{
			// Only x and y of the position and the z rotation are kept, as the object moves in a
			// 2D plane.
			set
			{
				Position = new Vector2(value.position.x, value.position.y);
				ZRotation = value.rotation.eulerAngles.z;
			}
		}

		/// <summary>
		/// Adds the rigidbody.
		/// </summary>
		/// <param name="body">The rigid body.</param>
		public void AddRigidbody(Rigidbody body)
		{
			// Each call appends one entry, so the lists grow in call order, one entry per
			// rigidbody, and index i pairs velocity with angular velocity.
			if (Velocities == null)
			{
				Velocities = new List<Vector2>();
			}
			var velocity = body.velocity;
			Velocities.Add(new Vector2(velocity.x, velocity.y));

			if (AngularVelocities == null)
			{
				AngularVelocities = new List<float>();
			}
			AngularVelocities.Add(body.angularVelocity.z);
		}

		/// <summary>
		/// Gets the 3D position.
		/// </summary>
		/// <returns><c>true</c>, if 3D position was able to be retrieved, <c>false</c> otherwise.</returns>
		/// <param name="position">The position.</param>
		public bool Get3DPosition(out Vector3 position)
		{
			// z is always 0 because only a 2D position is stored.
			position = Vector3.zero;
			if (!Position.HasValue)
			{
				return false;
			}
			position.x = Position.Value.x;
			position.y = Position.Value.y;
			return true;
		}

		/// <summary>
		/// Gets the 3D rotation.
		/// </summary>
		/// <returns><c>true</c>, if 3D rotation was gotten, <c>false</c> otherwise.</returns>
		/// <param name="rotation">The rotation.</param>
		public bool Get3DRotation(out Quaternion rotation)
		{
			if (!ZRotation.HasValue)
			{
				rotation = Quaternion.identity;
				return false;
			}
			rotation = Quaternion.Euler(0, 0, ZRotation.Value);
			return true;
		}

		/// <summary>
		/// Gets the hashtable.
		/// </summary>
		/// <returns>The hashtable.</returns>
		public Hashtable GetHashtable()
		{
			// Values are written as fixed four-decimal strings, e.g. 1.23456 becomes "1.2346", so
			// a round trip may lose precision.
			Hashtable ht = new Hashtable
			{
				{"time", Time.ToString("F4")},
			};

			if (Position.HasValue)
			{
				Hashtable objectTable = new Hashtable
				{
					{"x", Position.Value.x.ToString("F4")},
					{"y", Position.Value.y.ToString("F4")}
				};
				ht.Add("position", objectTable);
			}

			if (PoseInfo.HasValue)
			{
				Hashtable objectTable = new Hashtable
				{
					{"x", PoseInfo.Value.x.ToString("F4")},
					{"y", PoseInfo.Value.y.ToString("F4")}
				};
				ht.Add("pose_info", objectTable);
			}

			if (ZRotation.HasValue)
			{
				ht.Add("z_rotation", ZRotation.Value.ToString("F4"));
			}


			if (Velocities != null)
			{
				ArrayList objectTableArray = new ArrayList();
				foreach (var velocity in Velocities)
				{
					objectTableArray.Add(new Hashtable
					{
						{"x", velocity.x.ToString("F4")},
						{"y", velocity.y.ToString("F4")}
					});
				}
				ht.Add("velocities", objectTableArray);
			}

			if (AngularVelocities != null)
			{
				ArrayList objectTableArray = new ArrayList();
				foreach (var angularVelocity in AngularVelocities)
				{
					objectTableArray.Add(angularVelocity.ToString("F4"));
				}
				ht.Add("angular_velocities", objectTableArray);
			}

			if (ExtraLerpingValues != null)
			{
				ArrayList objectTableArray = new ArrayList();
				foreach (var ExtraLerpingValue in ExtraLerpingValues)
				{
					objectTableArray.Add(new Hashtable
					{
						{"x", ExtraLerpingValue.x.ToString("F4")},
						{"y", ExtraLerpingValue.y.ToString("F4")},
						{"z", ExtraLerpingValue.z.ToString("F4")}
					});
				}
				ht.Add("extra_lerpings", objectTableArray);
			}

			// An empty Extra writes no key; reading it back then leaves Extra as an empty list.
			if (Extra.Count > 0)
			{
				// Written as an array, while the reader expects an ArrayList, so an unconverted
				// table reads back with Extra empty.
				ht.Add("extra", Extra.ToArray());
			}

			return ht;
		}

		/// <summary>
		/// Lerps the specified snapshot with its lower and upper bounds, given a time.
		/// </summary>
		/// <returns>The interpolated snapshot.</returns>
		/// <param name="lower">Lower snapshot.</param>
		/// <param name="upper">Upper snapshot.</param>
		/// <param name="time">Time.</param>
		public static ObjectSnapshot Lerp(ObjectSnapshot lower, ObjectSnapshot upper, float time)
		{
			// Clamped by InverseLerp to 0..1, so a time outside the two snapshots holds the nearer
			// end. Example: lower at 2.0, upper at 3.0, time 2.25 gives 0.25. Equal times give 0.
			time = Mathf.InverseLerp(lower.Time, upper.Time, time);

			// Sized from the lower snapshot only as a capacity hint; Extra is replaced below
			// anyway.
			ObjectSnapshot snapshot = new ObjectSnapshot(lower.Extra.Count);
			if (lower.Position != null && upper.Position != null)
			{
				snapshot.Position = Vector2.Lerp(lower.Position.Value, upper.Position.Value, time);
			}
			if (lower.PoseInfo != null && upper.PoseInfo != null)
			{
				snapshot.PoseInfo = Vector2.Lerp(lower.PoseInfo.Value, upper.PoseInfo.Value, time);
			}

			if (lower.Velocities != null && upper.Velocities != null)
			{
				int length = lower.Velocities.Count;
				// Lists of different lengths cannot be paired by index, so the field stays null on
				// the result.
				if (length == upper.Velocities.Count)
				{
					snapshot.Velocities = new List<Vector2>(length);
					for (int i = 0; i < length; ++i)
					{
						snapshot.Velocities.Add(Vector2.Lerp(lower.Velocities[i], upper.Velocities[i], time));
					}
				}
			}

			if (lower.AngularVelocities != null && upper.AngularVelocities != null)
			{
				int length = lower.AngularVelocities.Count;
				if (length == upper.AngularVelocities.Count)
				{
					snapshot.AngularVelocities = new List<float>(length);
					for (int i = 0; i < length; ++i)
					{
						snapshot.AngularVelocities.Add(Mathf.Lerp(lower.AngularVelocities[i], upper.AngularVelocities[i], time));
					}
				}
			}

			if (lower.ZRotation != null && upper.ZRotation != null)
			{
				// LerpAngle takes the shortest arc, so 350 to 10 at 0.5 gives 360 (same as 0), not
				// 180.
				snapshot.ZRotation = Mathf.LerpAngle(lower.ZRotation.Value, upper.ZRotation.Value, time);
			}

			if (lower.ExtraLerpingValues != null && upper.ExtraLerpingValues != null)
			{
				int length = lower.ExtraLerpingValues.Count;
				if (length == upper.ExtraLerpingValues.Count)
				{
					snapshot.ExtraLerpingValues = new List<Vector3>(length);
					for (int i = 0; i < length; ++i)
					{
						Vector3 lerping = Vector3.Lerp(lower.ExtraLerpingValues[i], upper.ExtraLerpingValues[i], time);
						// The z component is treated as an angle so it wraps the short way, e.g.
						// 350 to 10 passes through 0 rather than 180.
						lerping.z = Mathf.LerpAngle(lower.ExtraLerpingValues[i].z, upper.ExtraLerpingValues[i].z, time);
						snapshot.ExtraLerpingValues.Add(lerping);
					}
				}
			}

			// Assume that the extra object is an event that should be cared about
			snapshot.Extra = time < 0.5f ? lower.Extra : upper.Extra;

			return snapshot;
		}

		/// <summary>
		/// Returns null when the key is missing, not a Hashtable, or unparsable, so a bad entry
		/// leaves the field unset instead of failing the whole snapshot.
		/// </summary>
		private static Vector2? GetVector2(Hashtable hashtable, string key)
		{
			try
			{
				if (hashtable.ContainsKey(key))
				{
					var table = hashtable[key] as Hashtable;
					if (table != null)
					{
						return new Vector2(
							float.Parse(table["x"].ToString()),
							float.Parse(table["y"].ToString()));
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
			return null;
		}
	}
}
