/*
 * Writes one text line per scene: its Uid, its assembly-qualified type name, then the scene's own
 * BuildLogItem fields, matching Graph's DRAWABLES lines.
 */
using PrisaZo.Scenes;
using System.Collections.Generic;
using System.IO;
namespace PrisaZo.Utils
{
    public class Serialiser
    {
        public void Serialise(StreamWriter iStream, List<ADrawable> iScenes)
        {
            foreach (ADrawable lCurrentScene in iScenes)
            {
                LogLineBuilder lBuilder = new LogLineBuilder();
                lBuilder.AppendInt(lCurrentScene.Uid);
                lBuilder.AppendString(lCurrentScene.GetType().AssemblyQualifiedName);
                lCurrentScene.BuildLogItem(lBuilder);
                iStream.WriteLine(lBuilder);
            }
        }
    }
}
