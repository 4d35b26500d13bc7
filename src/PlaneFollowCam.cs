using UnityEngine;

public class PlaneFollowCam : MonoBehaviour
{
    public Transform cam;
    
    private Vector3 tempVector;

    void Start()
    {
        
    }
    void Update()
    {
        
    }
    void FixedUpdate()
    {
        // Follows the camera horizontally while the height stays fixed at -3.
        tempVector = cam.transform.position;
        tempVector.y = -3f;
        transform.position = tempVector;
    }
}
