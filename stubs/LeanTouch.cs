// Stand-in for the Lean Touch asset (namespace Lean): not the asset, only the members that the
// game's scripts call. Whoever plays the host fills LeanTouch.Fingers each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
    public static class LeanTouch
    {
        /// <summary>The fingers down this frame.</summary>
        public static List<LeanFinger> Fingers = new List<LeanFinger>();
    }

    public class LeanFinger
    {
        public int Index;
        public Vector2 StartScreenPosition;
        public Vector2 LastScreenPosition;
        public Vector2 ScreenPosition;
        public bool StartedOverGui;
        public bool Tap;

        public Vector2 DeltaScreenPosition => ScreenPosition - LastScreenPosition;

        public Vector3 GetWorldPosition(float distance, Camera camera = null)
        {
            return WorldPosition(ScreenPosition, distance, camera);
        }

        public Vector3 GetDeltaWorldPosition(float distance, Camera camera)
        {
            return WorldPosition(ScreenPosition, distance, camera) - WorldPosition(LastScreenPosition, distance, camera);
        }

        static Vector3 WorldPosition(Vector2 screenPosition, float distance, Camera camera)
        {
            return (camera ?? Camera.main).ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, distance));
        }
    }
}
