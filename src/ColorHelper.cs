/*
 * Stores scene color assets and, whenever a scene color record can't be found, falls back to a
 * random pairing of camera background and road color. The single instance is resolved lazily from
 * the scene on first access. Awake indexes the road textures by name. The three load and change
 * methods each look up a scenecolorData record by id, keep it in m_scenecolorData, and call
 * RandomColor when the lookup returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorHelper : MonoBehaviour
{
    /// <summary>
    /// 实例对象
    /// </summary>
    private static ColorHelper _instance;

    /// <summary>
    /// 实例对象
    /// </summary>
    public static ColorHelper Instance
    {
        get
        {
            if (_instance == null)
            {
                // An active GameObject named "Scripts" that carries this component must exist;
                // otherwise Find returns null and the GetComponent call throws.
                _instance = GameObject.Find("Scripts").GetComponent<ColorHelper>();
            }
            return _instance;
        }
    }

    public List<Color> camColor;
    public List<Color> roadColor;
    public List<Texture2D> roadTextures;
    private Dictionary<string, Texture2D> roadTextureDic;

    public Camera m_camera;
    public Material m_roadMat;
    public Material m_boxMat;
    public scenecolorData m_scenecolorData;
    public GameObject water;

    private void Awake()
    {
        roadTextureDic = new Dictionary<string, Texture2D>();
        roadTextureDic.Clear();
        for(int i =0; i < roadTextures.Count; i++)
        {
            // Dictionary.Add throws on a repeated key, so every texture in roadTextures needs a
            // distinct name.
            roadTextureDic.Add(roadTextures[i].name,roadTextures[i]);
        }
    }

    public void RandomColor()
    {
        // One index selects from both lists, so camColor and roadColor pair up by position.
        // roadColor needs at least as many entries as camColor. The upper bound is exclusive: with
        // 3 colors the index is 0 to 2.
        int index = UnityEngine.Random.Range(0, camColor.Count);
        m_camera.backgroundColor = camColor[index];
        m_roadMat.SetColor("_Color", roadColor[index]);
    }

    public void LoadEnvironment(int scenecolorId)
    {
        // A null record picks random colors, logs the message and returns.
        m_scenecolorData = Table<scenecolorData>.Find(scenecolorId);
        if (m_scenecolorData == null)
        {
            RandomColor();
            Debug.Log("没有该场景方案");
            return;
        }
    }

    public void LoadEnvironmentMaterial(Material m_roadMat,int scenecolorId)
    {
        m_scenecolorData = Table<scenecolorData>.Find(scenecolorId);
        if (m_scenecolorData == null)
        {
            RandomColor();
            Debug.Log("没有该场景方案");
            return;
        }
    }

    public void ChangeEnvironment(int scenecolorId)
    {
        m_scenecolorData = Table<scenecolorData>.Find(scenecolorId);
        if (m_scenecolorData == null)
        {
            RandomColor();
            Debug.Log("没有该场景方案");
            return;
        }
    }
}
