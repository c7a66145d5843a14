/*
 * Labels an object with an add-on kind and an optional texture.
 */
using UnityEngine;
using DALTETEC.Math;

public class Addon : MonoBehaviour
{
    public enum AddonType { NONE=-1, Livery, GfxMdl, Wheel, Neon };

    public Texture texture;

    public AddonType type = AddonType.NONE;
}
