using UnityEngine;
using System.IO;
using System.Collections;

public class WaterSnapshot : MonoBehaviour
{
    [SerializeField]
    RenderTexture securityCameraTexture;

    [SerializeField]
    Camera securityCamera;

    [SerializeField]
    Shader waterShader;

    [SerializeField]
    Material mat;

    void LateUpdate()
    {
    }

    /// <summary>
    /// Waits for end of frame, renders the camera, blits through mat into a float texture, and
    /// writes it as PNG to persistentDataPath/camera_image.png. The previous active RenderTexture
    /// is restored before encoding, and both textures are destroyed after writing.
    /// </summary>
    public IEnumerator SaveCameraView()
    {
        yield return new WaitForEndOfFrame();

        RenderTexture currentActiveRT = RenderTexture.active;

        RenderTexture.active = securityCamera.targetTexture;

        RenderTexture createdRenderTexture = new RenderTexture(securityCamera.targetTexture.width, securityCamera.targetTexture.height, 0, RenderTextureFormat.ARGBFloat);
        createdRenderTexture.Create();

        securityCamera.Render();
        Graphics.Blit(securityCamera.targetTexture, createdRenderTexture, mat);
        RenderTexture.active = createdRenderTexture;

        Texture2D image = new Texture2D(securityCamera.targetTexture.width, securityCamera.targetTexture.height, TextureFormat.RGBAFloat, false);
        image.ReadPixels(new Rect(0, 0, securityCamera.targetTexture.width, securityCamera.targetTexture.height), 0, 0);
        image.Apply();

        RenderTexture.active = currentActiveRT;

        var bytes = image.EncodeToPNG();
        File.WriteAllBytes(Application.persistentDataPath + "/camera_image.png", bytes);

        // Both snapshot textures are made anew on every call, so they are freed once written.
        Destroy(createdRenderTexture);
        Destroy(image);
    }
}
