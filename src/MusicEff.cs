/*
 * Animates a row of bar objects to the audio heard by the AudioListener. The AddPoint methods
 * spawn left or right prefabs along straight stretches into PointList. Each frame, Update picks a
 * random window of points, sets their heights from a 64-bin spectrum and then lets them fall back.
 * ClearAll kills their tweens and destroys them.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class MusicEff : MonoBehaviour
{

    public int PointNum = 128;
    public int ShowLength = 10;
    public float radius = 1f;
    public float power = 1f;


    public List<Transform> PointList = new List<Transform>();

    int StartPoint;
    int EFLength;
    float cd;
    float tempScale;
    Transform tempTransform;

    public Camera camera;

    public Transform carTransform;

    public GameObject musicPrefabLeft;
    public GameObject musicPrefabRight;

    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {

        if (PointList.Count == 0)
        {
            return;
        }
        PointNum = PointList.Count;
        // EFLength is ShowLength plus 0 to 9. The window covers twice that many points, starting
        // at a random one.
        EFLength = ShowLength + Random.Range(0, 10);
        StartPoint = Random.Range(0, PointNum);

        float[] spectrum = AudioListener.GetSpectrumData(64, 0, FFTWindow.BlackmanHarris);

        // Mathf.Repeat wraps indices past the end. With 100 points, StartPoint 95 and EFLength 5,
        // points 95 to 99 and then 0 to 4 animate.
        for (int i = StartPoint; i < StartPoint + (EFLength * 2); i++)
        {
            // Only points within 50 units of the car animate; a farther one keeps its running fall.
            if (Vector3.Distance(PointList[(int)Mathf.Repeat(i, PointNum)].transform.position,
                carTransform.position) < 50)
            {
                DOTween.Kill(PointList[(int)Mathf.Repeat(i, PointNum)]);
                // The bin is |EFLength - offset|. With EFLength 12, offset 0 reads bin 12, offset
                // 12 reads bin 0 and offset 23 reads bin 11, so the spectrum is mirrored around
                // the window's middle. The bin stays below 64 only while ShowLength is at most 54.
                PointList[(int)Mathf.Repeat(i, PointNum)].transform.DOScaleY(Mathf.Clamp(spectrum[Mathf.Abs(EFLength - i + StartPoint)] * 100 * power, 0f, 1.2f), 0.2f);
                // The bar rises over 0.2 s, then falls to 0.01 over 0.5 s once the rise ends. The
                // Kill above cancels any rise or fall left from an earlier frame.
                PointList[(int)Mathf.Repeat(i, PointNum)].transform.DOScaleY(0.01f, 0.5f).SetDelay(0.2f);
            }



        }

    }


    public void AddPointLeft(Vector3 point)
    {
        GameObject go = Instantiate(musicPrefabLeft);
        // Left points are shifted 5 units along +z from the given point.
        go.transform.position = point + Vector3.forward * 5;
        go.transform.SetParent(transform, false);
        go.SetActive(true);
        PointList.Add(go.transform);
    }

    public void AddPointLeftDir0(Vector3 start, Vector3 end)
    {
        // One point every radius units from start, as BuildCreater lays its trees; Dir 0 runs along +x.
        for (int i = 0; i < (int)((end.x - start.x) / radius); i++)
        {
            AddPointLeft(start + Vector3.right * radius * i);
        }
    }

    public void AddPointLeftDir1(Vector3 start, Vector3 end)
    {
        // Dir 1 runs along -z.
        for (int i = 0; i < (int)((start.z - end.z) / radius); i++)
        {
            AddPointLeft(start + Vector3.back * radius * i);
        }
    }

    public void AddPointRight(Vector3 point)
    {
        GameObject go = Instantiate(musicPrefabRight);
        go.transform.position = point;
        go.transform.SetParent(transform, false);
        go.SetActive(true);
        PointList.Add(go.transform);
    }

    public void AddPointRightDir0(Vector3 start, Vector3 end)
    {
        for (int i = 0; i < (int)((end.x - start.x) / radius); i++)
        {
            AddPointRight(start + Vector3.right * radius * i);
        }
    }

    public void AddPointRightDir1(Vector3 start, Vector3 end)
    {
        for (int i = 0; i < (int)((start.z - end.z) / radius); i++)
        {
            AddPointRight(start + Vector3.back * radius * i);
        }
    }

    public void ClearAll()
    {
        foreach (var point in PointList)
        {
            if (point != null)
            {
                point.transform.DOKill();
                Destroy(point.gameObject);
            }
        }
        PointList.Clear();
    }
}
