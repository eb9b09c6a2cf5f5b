using Microsoft.Xna.Framework.Graphics;

namespace DorneMex.FVideo
{
    public partial class XNAVideo
    {
        /// <summary>
        /// Resets the device with a back buffer of width x height (ResX and ResY report it
        /// afterwards), draws into a viewport of viewportWidth x viewportHeight from its top-left
        /// corner, and rebuilds what Init builds from the device.
        /// </summary>
        public void RestartRenderer(int width, int height, int viewportWidth, int viewportHeight)
        {
            PresentationParameters parameters = graphicsDevice.PresentationParameters.Clone();
            parameters.BackBufferWidth = width;
            parameters.BackBufferHeight = height;
            graphicsDevice.Reset(parameters);
            graphicsDevice.Viewport = new Viewport(0, 0, viewportWidth, viewportHeight);
            Init(graphicsDevice);
        }
    }
}
