/*
 * Spins the wheel about its local x axis each frame while turning is on, at the rate that matches
 * the given linear speed.
 */
using UnityEngine;

/// <summary>
/// 车轮：转动时按车速绕自身 x 轴滚动，一秒转过 车速 / 周长 圈。
/// </summary>
public class CarWheel : MonoBehaviour
{
    public float radius = 0.35f;
    /// <summary>开车前空转（原地轰油）用的默认车速，开车后由 UpdateSpeed 改为赛道最高速</summary>
    public float speed = 10;
    private bool isTurn;

    public void StartTurn()
    {
        isTurn = true;
    }

    public void StopTurn()
    {
        isTurn = false;
    }

    public void UpdateSpeed(float speed)
    {
        this.speed = speed;
    }

    void Update()
    {
        if (isTurn)
        {
            // Example: speed 10 and radius 0.35 give a circumference of about 2.2, so about 4.55
            // turns per second, about 1637° per second.
            transform.Rotate(speed / (2 * Mathf.PI * radius) * 360f * Time.deltaTime, 0, 0);
        }
    }
}
