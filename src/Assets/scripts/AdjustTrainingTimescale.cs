using UnityEngine;


namespace MLAgentsExamples
{
    /// <summary>
    /// A simple class that allows the scene to be sped up or returned to realtime.
    /// Allows users to "fast forward" training. Also enables realtime physics, thus allowing the visualizations to react effectively.
    /// </summary>
    public class AdjustTrainingTimescale : MonoBehaviour
    {
        /// <summary>
        /// Each key is checked on its own, so when several go down in one frame the later checks
        /// win. Key 0 then doubles whatever an earlier key just set.
        /// </summary>
        void Update()
        {
            // Allow the user to 'dial up / slow down time' while training. 
            // This accelerates training when it is running in the Editor.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                Time.timeScale = 1.0f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                Time.timeScale = 2.0f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                Time.timeScale = 3.0f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                Time.timeScale = 4.0f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha5))
            {
                Time.timeScale = 5.0f;
            }
            if (Input.GetKeyDown(KeyCode.Alpha6))
            {
                Time.timeScale = 6.0f;
            }
            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                Time.timeScale = 7.0f;
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                Time.timeScale = 8.0f;
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                Time.timeScale = 9.0f;
            }
            // Key 0 compounds instead of setting a value: 3 becomes 6, then 12 on the next press.
            // Keys 1 to 9 always restore an absolute scale.
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                Time.timeScale *= 2.0f;
            }
        }
    }
}
