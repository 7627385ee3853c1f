/*
 * Holds a bitmap, loaded from a file or handed in, and uploads it as an RGBA OpenGL texture when
 * glInit runs. Width, height and aspect ratio are taken once at construction. The bitmap is
 * flipped vertically up front so its rows suit OpenGL's bottom-up layout, and it is disposed along
 * with the texture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PrisaZo.Media.Directshow;
using PrisaZo.Logging;
using Tao.OpenGl;

namespace PrisaZo.Media.OpenGl
{
    internal class GlImageTexture : AGlTexture
    {
        private Bitmap mImage;
        private int mWidth;
        private int mHeight;
        private float mWidthHeightRatio;


        public GlImageTexture(String iFileName)
            : base(new FileInfo(iFileName).Name, iFileName)
        {
            // A missing file gets FILE_NOT_FOUND; any failure while decoding is turned into
            // UNRECOGNISED_FORMAT below.
            if (!File.Exists(iFileName))
                throw new MediaException("File not found : " + new FileInfo(iFileName).Name, AvException.FILE_NOT_FOUND);
            try
            {
                mImage = new Bitmap(iFileName);
                mHeight = mImage.Height;
                mWidth = mImage.Width;
                mWidthHeightRatio = mWidth / (float)mHeight;
                // Rotate180FlipX is a vertical flip: the bottom image row comes first in memory,
                // which glTexImage2D places at texture coordinate t = 0.
                mImage.RotateFlip(RotateFlipType.Rotate180FlipX);
            }
            catch (Exception ex)
            {
                throw new MediaException("Failed to load image file : " + new FileInfo(iFileName).Name + ". Are you sure this is a vaild image file?", AvException.UNRECOGNISED_FORMAT);
            }
        }
        /// <summary>
        /// Flips the caller's bitmap in place and disposes it on disposal, so the caller must not
        /// keep using it.
        /// </summary>
        internal GlImageTexture(string iName, Bitmap iImage)
            : base(iName, iName)
        {
            mImage = iImage;
            mHeight = mImage.Height;
            mWidth = mImage.Width;
            mWidthHeightRatio = mWidth / (float)mHeight;
            mImage.RotateFlip(RotateFlipType.Rotate180FlipX);
        }
        public override int Width
        {
            get { return mWidth; }
        }

        public override int Height
        {
            get { return mHeight; }
        }

        public override float WidthHeightRatio
        {
            get { return mWidthHeightRatio; }
        }

        protected override void glInit()
        {
            base.glInit();
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            BitmapData bitmapdata;
            // Format32bppArgb is stored as B, G, R, A bytes, which matches GL_BGRA with unsigned
            // bytes; the bits are unlocked right after the upload.
            bitmapdata = mImage.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA8, Width, Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, bitmapdata.Scan0);
            mImage.UnlockBits(bitmapdata);
        }

        protected override void DisposeActions(bool iDisposing)
        {
            base.DisposeActions(iDisposing);
            if (iDisposing && mImage != null)
            {
                mImage.Dispose();
            }
        }
    }
}
