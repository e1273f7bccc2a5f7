/*
 * Blurs the camera image by first copying it into a smaller temporary texture, then running pairs
 * of blur passes that bounce between two temporary textures, and finally blending the blurred
 * result with the untouched source through a second material. dofIllum and dofOffset are pushed to
 * that blending material on every frame. The blending material is made in OnEnable, while the blur
 * material is made on the first render after it is missing.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class GaussianBlur : MonoBehaviour
{
    public enum DownSampleMode
    {
        Off,
        Half,
        Quarter
    }
    public float dofOffset;
    public float dofIllum = 1.5f;

    [SerializeField] private Shader shader;
    [SerializeField] private Shader opShader;
    [SerializeField] private DownSampleMode _downSampleMode = DownSampleMode.Quarter;
    [SerializeField, Range(0, 8)] private int iteration = 4;

    private Material material;
    private Material opMaterial;

    private void OnEnable()
    {
        opMaterial = new Material(opShader);
    }

    private void OnDisable()
    {
        // Both materials are made again on the next enable and render.
        DestroyImmediate(opMaterial);
        if (material != null)
            DestroyImmediate(material);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (material == null)
        {
            material = new Material(shader);
            material.hideFlags = HideFlags.HideAndDontSave;
        }

        opMaterial.SetFloat("_DofIllum", dofIllum);
        opMaterial.SetFloat("_DofOffset", dofOffset);

        RenderTexture rt1;
        RenderTexture rt2;

        if(this._downSampleMode == DownSampleMode.Half)
        {
            // Sizes use integer division, so a 1920x1080 source gives 960x540 here and 480x270 in
            // Quarter mode.
            rt1 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0);
            rt2 = RenderTexture.GetTemporary(source.width / 2, source.height / 2, 0);

            Graphics.Blit(source, rt1);
        }
        else if(this._downSampleMode == DownSampleMode.Quarter)
        {
            rt1 = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0);
            rt2 = RenderTexture.GetTemporary(source.width / 4, source.height / 4, 0);

            // Only Quarter mode runs shader pass 0 while shrinking; Half and Off do a plain copy.
            Graphics.Blit(source, rt1, material, 0);
        }
        else
        {
            rt1 = RenderTexture.GetTemporary(source.width, source.height, 0);
            rt2 = RenderTexture.GetTemporary(source.width, source.height, 0);
            Graphics.Blit(source, rt1);
        }

        // Each round runs pass 1 from rt1 into rt2, then pass 2 back into rt1, so the result
        // always ends in rt1. With iteration 0, rt1 holds only the downsampled copy.
        // DiscardContents lets Unity skip keeping the old contents before each texture is
        // overwritten.
        for (int i = 0; i < iteration; i++)
        {
            rt2.DiscardContents();
            Graphics.Blit(rt1, rt2, material, 1);
            rt1.DiscardContents();
            Graphics.Blit(rt2, rt1, material, 2);
        }

        opMaterial.SetTexture("_A", rt1);
        opMaterial.SetTexture("_B", source);
        // No main texture is given, so the blending shader reads both inputs from _A and _B.
        Graphics.Blit(null, destination, opMaterial);

        // The temporaries go back to Unity's pool every frame, so they are not kept between
        // renders.
        RenderTexture.ReleaseTemporary(rt1);
        RenderTexture.ReleaseTemporary(rt2);
    }
}
