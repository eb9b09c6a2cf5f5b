/*
 * Callback that takes a path string and returns the loaded Texture2D.
 */
using Microsoft.Xna.Framework.Graphics;

namespace DorneMex
{
    public delegate Texture2D LoadTextureDelegate(string path);
}
