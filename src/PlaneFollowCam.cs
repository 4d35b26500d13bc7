/*
 * Keeps this object under the camera each physics step, pinned at height -3.
 */
using UnityEngine;

public class PlaneFollowCam : MonoBehaviour
{
    public Transform cam;
    
    private Vector3 followPos;

    void Start()
    {
        
    }
    void Update()
    {
        
    }
    void FixedUpdate()
    {
        followPos = cam.transform.position;
        followPos.y = -3f;
        transform.position = followPos;
    }
}
