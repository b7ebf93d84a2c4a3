/*
 * Drives one Touch controller's model, laser pointer and hand animator from OVRInput every frame.
 * The model is toggled only when the connection state changes, the laser follows visibility and
 * last-used-controller rules, and the animator receives button, thumbstick, grip and trigger
 * values while the controller is connected and the animator object is active.
 */
using UnityEngine;

namespace OVRTouchSample
{
    public class TouchController : MonoBehaviour
    {
        [SerializeField]
        private OVRInput.Controller m_controller;

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private GameObject m_model;

        [SerializeField]
        private GameObject m_laser;

        private bool m_prevControllerConnected;
        private bool m_prevControllerConnectedCached;

        public bool Hidden { get; set; }

        private void Update()
        {
            bool controllerConnected = OVRInput.IsControllerConnected(m_controller);
            // Also runs on the first frame through the cached flag. The model shows while the
            // controller is connected.
            if (controllerConnected != m_prevControllerConnected || !m_prevControllerConnectedCached)
            {
                m_model.SetActive(controllerConnected);

                m_prevControllerConnected = controllerConnected;
                m_prevControllerConnectedCached = true;
            }

            if (m_laser != null) {
                OVRInput.Controller ac = OVRInput.GetActiveController();
                // The laser needs three conditions at once: not Hidden or a Portal instance
                // present, this controller being the last used Touch controller, and the active
                // controller being either the combined Touch pair or this one.
                bool show_laser = ((!Hidden || Portal.HasInstance) && ControllerManager.LastUsedTouchController == m_controller && (ac == OVRInput.Controller.Touch || ac == m_controller));
                m_laser.SetActive(show_laser);
            }


            // When either early return is taken, the animator parameters keep their last values.
            if (!controllerConnected)
                return;

            if (!m_animator.gameObject.activeInHierarchy)
                return;

            m_animator.SetFloat("Button 1", OVRInput.Get(OVRInput.Button.One, m_controller) ? 1.0f : 0.0f);
            m_animator.SetFloat("Button 2", OVRInput.Get(OVRInput.Button.Two, m_controller) ? 1.0f : 0.0f);
            m_animator.SetFloat("Joy X", OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, m_controller).x);
            m_animator.SetFloat("Joy Y", OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, m_controller).y);
            m_animator.SetFloat("Grip", OVRInput.Get(OVRInput.Axis1D.PrimaryHandTrigger, m_controller));
            m_animator.SetFloat("Trigger", OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, m_controller));
        }
    }
}
