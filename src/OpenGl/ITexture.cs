/*
 * Size, aspect ratio, GL id and binding for an OpenGL texture.
 */
namespace PrisaZo.OpenGl
{
    public interface ITexture
    {
        int Width { get; }
        int Height { get; }
        float WidthHeightRatio { get; }
        void glBindTexture();
        int GlTextureId { get; }
    }
}
