using UnityEngine;

// Handles global input bindings
public class KeyBinding : MonoBehaviour
{
    // Private variables
    private CameraController _cameraController = null;

    // Initialize camera controller
    public void Start()
    {
        // Get reference to camera controller
        if (GameCamera.Current != null)
            _cameraController = GameCamera.Current.CameraController;
    }

    // Update method
    public void Update()
    {
        // Handle press Escape
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Display menu in-game
            if (GameInstance.Current != null)
            {
                // Toggle pause menu
                if (GUIPauseMenu.IsVisible)
                    GUIPauseMenu.Hide();
                else
                    GUIPauseMenu.Show();
            }
            else
            {
                // Exit game
                Game.Exit();
            }
        }

        // Handle camera movement input
        if (_cameraController != null)
        {
            // Handle pan
            {
                // Calculate input amount
                float h = Input.GetButton("Camera Move Horizontal") ? Input.GetAxis("Camera Move Horizontal") : 0;
                // Each axis is read only while its button is held and is otherwise forced to 0, so
                // an axis value that is still easing back to zero after release does not keep
                // panning.
                float v = Input.GetButton("Camera Move Vertical") ? Input.GetAxis("Camera Move Vertical") : 0;
                // Horizontal maps to x and vertical to y. When both are zero, Pan is not called at
                // all.
                Vector2 direction = new Vector2(h, v);

                // Handle pan
                if (direction != Vector2.zero)
                    _cameraController.Pan(direction);
            }

            // Handle rotate
            if (Input.GetButton("Camera Rotate"))
            {
                // Calculate input amount
                float rotate = Input.GetAxis("Camera Rotate");

                // Start new rotate
                _cameraController.Rotate(rotate);
            }

            // Handle zoom
            if (Input.GetButton("Camera Zoom"))
            {
                // Calculate input amount
                float zoom = Input.GetAxis("Camera Zoom");

                // Start new zoom
                _cameraController.Zoom(zoom);
            }
        }
    }
}
