/*
 * Scene reference that accepts only texture targets, refusing any other drawable with
 * FAIL_REQUIRE_TEXTURE before the base check runs.
 */
using PrisaZo.Media;

namespace PrisaZo.Scenes
{
	class TextureRef : SceneRef
	{
		public TextureRef(IParentNode iParent) : base(iParent)
		{
		}

		protected override SceneRef.eSetResult CheckValidity(ADrawable iTarget)
		{
			if (iTarget is ATexture)
			{
				return base.CheckValidity(iTarget);
			}
			else
			{
				return eSetResult.FAIL_REQUIRE_TEXTURE;
			}

		}
	}
}
