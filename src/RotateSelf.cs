/*
 * Turns the object speed degrees about its local up axis each physics step.
 */
using UnityEngine;

public class RotateSelf : MonoBehaviour
{
    public float speed = 2;

    void Start()
    {

    }

    void FixedUpdate()
    {
        transform.Rotate(Vector3.up * speed);
    }
}
