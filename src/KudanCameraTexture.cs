/*
 * Shows the texture of the Kudan background renderer in a UI RawImage and sizes it to cover the
 * whole parent canvas while keeping the texture's aspect ratio. Update compares the texture every
 * frame and resizes only when it changes, which also covers the first frame.
 */
using Kudan.AR;

using UnityEngine;
using UnityEngine.UI;

public class KudanCameraTexture : MonoBehaviour
{
    [SerializeField]
    private Renderer backgroundRenderer;

    private RawImage rawImage;

    private Texture texture;

    private RectTransform rectTransform;

    private KudanTracker kudanTracker;

    private Camera kudanCamera;

    private Matrix4x4 lastMatrix;

    private Matrix4x4 currentMatrix;

    void Awake()
    {
        rawImage = GetComponent<RawImage>();
        rectTransform = GetComponent<RectTransform>();
        kudanTracker = FindObjectOfType<KudanTracker>();
        kudanCamera = kudanTracker.GetComponent<Camera>();
        lastMatrix = kudanCamera.projectionMatrix;
    }

    void Update()
    {
        if (texture == null || texture != backgroundRenderer.material.mainTexture)
        {
            texture = backgroundRenderer.material.mainTexture;
            rawImage.texture = texture;
            AdjustRectTransform();
        }

        lastMatrix = kudanTracker.GetComponent<Camera>().projectionMatrix   ;
    }

    private void AdjustRectTransform()
    {
        Vector2 tSize = new Vector2(texture.width, texture.height);
        Vector2 cSize = GetComponentInParent<Canvas>().GetComponent<RectTransform>().sizeDelta; ;
        float textureRatio = tSize.x / tSize.y;
        float canvasRatio = cSize.x / cSize.y;

        Vector2 newSize;
        newSize = new Vector2();

        // Covers the canvas and lets the other side overflow: a 1280x720 texture (ratio 1.78) on a
        // 1080x1920 canvas (ratio 0.5625) gets height 1920 and width about 3413; a relatively
        // narrower texture fills the width instead.
        if (textureRatio > canvasRatio)
        {
            newSize.x = (textureRatio) * cSize.y;
            newSize.y = cSize.y;
        }
        else
        {
            newSize.x = cSize.x;
            newSize.y = (cSize.x / textureRatio);

        }

        rectTransform.sizeDelta = newSize;
    }

    private void AdjustFov()
    {
        float a = currentMatrix[0];
        float b = currentMatrix[4 + 1];
        float c = currentMatrix[8 + 2];
        float d = currentMatrix[12 + 2];
        float e = (b) / (a);
        float f = (c - 1) / (1 + c);
        float g = (d) * (1 - f) / ((2) * f);
        float h = (f) * g;
        // Vertical field of view as 2·atan(1/b) in degrees, b being element [1,1] of
        // currentMatrix, index 5 in Unity's column-major order.
        float FOV = 57.2957795f * (2) * Mathf.Atan(1 / b);

        Debug.Log(FOV);

        kudanTracker.GetComponent<Camera>().fieldOfView = FOV;

    }
}
