/*
 * Grows and softens the opaque shape of a source texture into a target texture, using fixed square
 * alpha kernels of 3, 5 and 7 pixels. ExpandTexture scans the source and, around each pixel whose
 * alpha exceeds 0.5, paints a solid black block into the target. SmoothTexture scans the same way
 * and stamps a black halo whose alpha falls from 1 at the centre, keeping the highest alpha each
 * target pixel receives. Both pick a kernel from a level of 0 to 2, read only from the source,
 * write to the target and, for a non-negative level, call Apply once after the scan. SaveTexture
 * writes a texture to disk as PNG.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class blur : MonoBehaviour
{
    private float[] level1;

    private float[] level2;

    private float[] level3;

    public int smoothLevel;

    public int expandLevel;

    public Texture2D sourceTex;

    public Texture2D expandTex;

    public Texture2D targetTex;

    public blur()
    {
        // 3x3 kernel read row by row: weight 1 at the centre, 0.5 on the four edge neighbours and
        // 0 at the corners.
        this.level1 = (new float[]
        {
            0f,
            0.5f,
            0f,
            0.5f,
            1f,
            0.5f,
            0f,
            0.5f,
            0f
        });
        // 5x5 kernel with the centre weight 1 at index 12; weights halve outward along each axis
        // and the corners are 0.
        this.level2 = (new float[]
        {
            0f,
            0.125f,
            0.25f,
            0.125f,
            0f,
            0.125f,
            0.25f,
            0.5f,
            0.25f,
            0.125f,
            0.25f,
            0.5f,
            1f,
            0.5f,
            0.25f,
            0.125f,
            0.25f,
            0.5f,
            0.25f,
            0.125f,
            0f,
            0.125f,
            0.25f,
            0.125f,
            0f
        });
        // 7x7 kernel with the centre weight 1 at index 24; weights fall off toward 0 at the
        // corners.
        this.level3 = (new float[]
        {
            0f,
            0f,
            0.0625f,
            0.125f,
            0.0625f,
            0f,
            0f,
            0f,
            0.0875f,
            0.1875f,
            0.25f,
            0.1875f,
            0.0875f,
            0f,
            0.0625f,
            0.1875f,
            0.375f,
            0.5f,
            0.375f,
            0.1875f,
            0.0625f,
            0.125f,
            0.25f,
            0.5f,
            1f,
            0.5f,
            0.25f,
            0.125f,
            0.0625f,
            0.1875f,
            0.375f,
            0.5f,
            0.375f,
            0.1875f,
            0.0625f,
            0f,
            0.0875f,
            0.1875f,
            0.25f,
            0.1875f,
            0.0875f,
            0f,
            0f,
            0f,
            0.0625f,
            0.125f,
            0.0625f,
            0f,
            0f
        });
    }

    public virtual void ExpandTexture(int expandInt, Texture2D tex, Texture2D sourceTex)
    {
        int startInt = default(int);
        float[] alphaArray = default(float[]);
        int size = default(int);
        // The level sets the kernel half-width (startInt), the side length (size = 2 * startInt +
        // 1) and the weights. A level above 2 leaves size at 0, so the scan paints nothing but
        // still calls Apply. A negative level skips the scan.
        if (expandInt == 0)
        {
            startInt = 1;
            alphaArray = this.level1;
            size = 3;
        }
        else
        {
            if (expandInt == 1)
            {
                startInt = 2;
                alphaArray = this.level2;
                size = 5;
            }
            else
            {
                if (expandInt == 2)
                {
                    startInt = 3;
                    alphaArray = this.level3;
                    size = 7;
                }
            }
        }
        if (expandInt >= 0)
        {
            for (int i = 0; i < sourceTex.width; i++)
            {
                for (int j = 0; j < sourceTex.height; j++)
                {
                    // Only source pixels with alpha above 0.5 count as part of the shape; an alpha
                    // of exactly 0.5 is treated as empty.
                    if (!(sourceTex.GetPixel(i, j).a <= 0.5))
                    {
                        this.ExpandTextureColor(i, j, startInt, alphaArray, size, tex, sourceTex);
                    }
                }
            }
            // Apply uploads all the SetPixel changes in one step; without it the edits stay only
            // in the CPU copy of the texture.
            tex.Apply();
        }
    }

    public virtual void ExpandTextureColor(int iPos, int jPos, int startInt, float[] alphaArray, int size, Texture2D tex, Texture2D sourceTex)
    {
        int alphaKount = 0;
        Color pixelColor = new Color(0f, 0f, 0f, 1f);
        // Covers the size-by-size block that starts startInt pixels left of and below the centre.
        // For example, a centre of (10,4) with startInt 2 covers x 8..12 and y 2..6. Cells outside
        // tex are skipped, and the weights are not read, so every covered cell becomes opaque
        // black.
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                if (iPos - startInt + i >= 0 && jPos - startInt + j >= 0 && iPos - startInt + i < tex.width && jPos - startInt + j < tex.height)
                {
                    int iNow = iPos - startInt + i;
                    int jNow = jPos - startInt + j;
                    tex.SetPixel(iNow, jNow, pixelColor);
                }
                alphaKount++;
            }
        }
    }

    public virtual void SmoothTexture(int smoothInt, Texture2D tex, Texture2D sourceTex)
    {
        int startInt = default(int);
        float[] alphaArray = default(float[]);
        int size = default(int);
        // Chooses the kernel exactly as ExpandTexture does; an out-of-range level gives size 0, so
        // nothing is stamped.
        if (smoothInt == 0)
        {
            startInt = 1;
            alphaArray = this.level1;
            size = 3;
        }
        else
        {
            if (smoothInt == 1)
            {
                startInt = 2;
                alphaArray = this.level2;
                size = 5;
            }
            else
            {
                if (smoothInt == 2)
                {
                    startInt = 3;
                    alphaArray = this.level3;
                    size = 7;
                }
            }
        }
        if (smoothInt >= 0)
        {
            for (int i = 0; i < sourceTex.width; i++)
            {
                for (int j = 0; j < sourceTex.height; j++)
                {
                    Color pixelColor = sourceTex.GetPixel(i, j);
                    if (!(pixelColor.a <= 0.5) && smoothInt > -1)
                    {
                        this.SetTextureColor(i, j, startInt, alphaArray, size, tex, sourceTex);
                    }
                    else
                    {
                        if (size > 512)
                        {
                            int neighborCount = default(int);
                            if (i > 1)
                            {
                                pixelColor = sourceTex.GetPixel(i - 1, j);
                                if (!(pixelColor.a <= 0.5))
                                {
                                    neighborCount++;
                                }
                            }
                            if (j > 0)
                            {
                                pixelColor = sourceTex.GetPixel(i, j - 1);
                                if (!(pixelColor.a <= 0.5))
                                {
                                    neighborCount++;
                                }
                            }
                            if (j < sourceTex.height - 1)
                            {
                                pixelColor = sourceTex.GetPixel(i, j + 1);
                                if (!(pixelColor.a <= 0.5))
                                {
                                    neighborCount++;
                                }
                            }
                            if (i < sourceTex.width - 1)
                            {
                                pixelColor = sourceTex.GetPixel(i + 1, j);
                                if (!(pixelColor.a <= 0.5))
                                {
                                    neighborCount++;
                                }
                            }
                            if (neighborCount > 1)
                            {
                                pixelColor.r = pixelColor.r * 0.5f;
                                pixelColor.b = pixelColor.b * 0.5f;
                                pixelColor.g = pixelColor.g * 0.5f;
                                pixelColor.a = 0.5f;
                                tex.SetPixel(i, j, pixelColor);
                            }
                        }
                    }
                }
            }
            tex.Apply();
        }
    }

    public virtual void SetTextureColor(int iPos, int jPos, int startInt, float[] alphaArray, int size, Texture2D tex, Texture2D sourceTex)
    {
        // alphaKount walks the kernel in row-major order and advances for every cell, including
        // cells clipped at the texture border, so the weight index stays i * size + j. For
        // example, a centre at (0,0) with size 3 still reads index 4 (weight 1) for itself.
        int alphaKount = 0;
        // RGB starts at zero and is only ever scaled, so every pixel written here is black; only
        // its alpha varies.
        Color pixelColor = new Color(0f, 0f, 0f, 1f);
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                if (iPos - startInt + i >= 0 && jPos - startInt + j >= 0 && iPos - startInt + i < tex.width && jPos - startInt + j < tex.height)
                {
                    pixelColor.a = alphaArray[alphaKount];
                    int iNow = iPos - startInt + i;
                    int jNow = jPos - startInt + j;
                    Color pixelColorNow = tex.GetPixel(iNow, jNow);
                    // Writes only when the kernel weight is higher than the alpha already in tex,
                    // so overlapping stamps keep the strongest value instead of adding up. With
                    // level1, a pixel holding 0.5 from a neighbour becomes 1 when an opaque
                    // pixel's centre lands on it.
                    if (!(pixelColor.a <= pixelColorNow.a))
                    {
                        pixelColor.r = pixelColor.r * (1 - pixelColor.a);
                        pixelColor.b = pixelColor.b * (1 - pixelColor.a);
                        pixelColor.g = pixelColor.g * (1 - pixelColor.a);
                        tex.SetPixel(iNow, jNow, pixelColor);
                    }
                }
                alphaKount++;
            }
        }
    }

    public virtual void SaveTexture(Texture2D myTexture, string name)
    {
        byte[] buf = null;
        // Encodes to PNG bytes and writes them into the working directory under smoothTex followed
        // by name, so name "A" gives smoothTexA.png; an existing file is overwritten.
        buf = myTexture.EncodeToPNG();
        string path = RuntimeServices.op_Addition(RuntimeServices.op_Addition(RuntimeServices.op_Addition(System.IO.Directory.GetCurrentDirectory(), "/smoothTex"), name), ".png");
        System.IO.File.WriteAllBytes(path, buf);
    }

    public virtual void Main()
    {
    }
}
