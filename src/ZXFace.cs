/*
 * Compares the faces in two image files using a native face library. The constructor starts the
 * library and creates one face manager handle that every comparison on the instance uses. Dispose,
 * or the finalizer if Dispose was never called, destroys that manager and shuts the library down,
 * behind a flag that stops a second run. CompareFile loads both images in color, builds a face
 * feature from each, asks for their similarity, then releases every handle. It returns the native
 * status, and ZX_ERR_SUCCESS means the score is valid.
 */
using System;
using System.Runtime.InteropServices;

namespace DaltaTix
{
    public class ZXFace : IDisposable
    {
        /// <summary>
        /// Four ints in declaration order; C# structs default to sequential layout, so this lines
        /// up with a native rectangle passed by ref or out.
        /// </summary>
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// Filled by the library: nAngle followed by the region rectangle, in that order.
        /// </summary>
        private struct FACEPOS
        {
            public uint nAngle;
            public RECT rcRegion;
        }

        /// <summary>
        /// Status values the native calls return as uint; CompareFile casts its result to int, so
        /// callers compare it with these.
        /// </summary>
        public const int ZX_ERR_SUCCESS         = 0;
        public const int ZX_ERR_INVALID_PARAMETER = 1;
        public const int ZX_ERR_INVALID_HANDLE 	  = 2;
        public const int ZX_ERR_INVALID_DATA 	  = 3;
        public const int ZX_ERR_MEMORY_NOT_ENOUGH = 4;
        public const int ZX_ERR_ACCESS_DENIED 	  = 5;
        public const int ZX_ERR_IMAGE_PROCESS     = 6;
        public const int ZX_ERR_LOAD_LIBRARY      = 7;
        public const int ZX_ERR_AUTHORIZATION     = 8;

        /// <summary>
        /// Values for the nType argument of image calls; CompareFile loads with ZX_IMG_TYPE_COLOR.
        /// </summary>
        public const int ZX_IMG_TYPE_NULL = 0;
        public const int ZX_IMG_TYPE_COLOR = 1;
        public const int ZX_IMG_TYPE_GRAY = 2;

        /// <summary>
        /// Values for the nOrigin argument of ZXCreateImageFromRawData.
        /// </summary>
        public const int ZX_IMG_ORIGIN_TOP = 1;
        public const int ZX_IMG_ORIGIN_DOWN = 2;

        /// <summary>
        /// Set before the native teardown, so a second Dispose, or the finalizer after an explicit
        /// Dispose, returns at once.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Face manager handle created in the constructor and shared by all CompareFile calls on
        /// this instance.
        /// </summary>
        private IntPtr m_hFaceMgr;

        /// <summary>
        /// Each import returns a status code, and handles come back through out parameters.
        /// </summary>
        [DllImport("ZXFace.dll")]
        private static extern uint ZXInitSdk();

        [DllImport("ZXFace.dll")]
        private static extern uint ZXDeinitSdk();

        [DllImport("ZXFace.dll")]
        private static extern uint ZXBase64Encode(byte[] pData, uint nDataSize, byte[] pBase64, out uint pnBase64Size);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXBase64Decode(byte[] pBase64, uint nBase64Size, byte[] pData, out uint pnDataSize);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateBuffer(uint nSize, out IntPtr phBuffer);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateBufferWithRawData(IntPtr pBits, uint nSize, out IntPtr phBuffer);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCloneBuffer(IntPtr hSrcBuffer, out IntPtr phBuffer);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXDestroyBuffer(IntPtr hBuffer);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetBufferBits(IntPtr hBuffer, out IntPtr ppBits);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetBufferSize(IntPtr hBuffer, out uint pnSize);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateImage(uint nWidth, uint nHeight, uint nType, out IntPtr phImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateImageWithRawData(IntPtr pBits, uint nWidth, uint nHeight, uint nWidthStep, uint nType, out IntPtr phImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateImageFromRawData(IntPtr pBits, uint nWidth, uint nHeight, uint nWidthStep, uint nType, uint nOrigin, out IntPtr phImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCloneImage(IntPtr hSrcImage, out IntPtr phImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCloneImageEx(IntPtr hSrcImage, out IntPtr phImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXDestroyImage(IntPtr hImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetHBITMAPOfImage(IntPtr hImage, out IntPtr phBitmap);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageBits(IntPtr hImage, out IntPtr ppBits);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageWidth(IntPtr hImage, out uint pnWidth);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageHeight(IntPtr hImage, out uint pnHeight);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageWidthStep(IntPtr hImage, out uint pnWidthStep);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageType(IntPtr hImage, out uint pnType);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXSetImageXDPI(IntPtr hImage, uint nXDPI);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXSetImageYDPI(IntPtr hImage, uint nYDPI);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageXDPI(IntPtr hImage, out uint pnXDPI);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageYDPI(IntPtr hImage, out uint pnYDPI);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXSetImageROI(IntPtr hImage, ref RECT pROI);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXResetImageROI(IntPtr hImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetImageROI(IntPtr hImage, out RECT pROI);

        [DllImport("ZXFace.dll", CharSet = CharSet.Unicode)]
        private static extern uint ZXLoadImage(string pszFileName, uint nType, out IntPtr phImage);

        [DllImport("ZXFace.dll", CharSet = CharSet.Unicode)]
        private static extern uint ZXSaveImage(IntPtr hImage, string pszFileName, uint nQuality);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCopyImage(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageMirror(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageFlip(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageLeft(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageRight(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageLeftMirror(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImageRightMirror(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXRotateImage180(IntPtr hImage, IntPtr hDestImage);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateFaceMgr(out IntPtr phFaceMgr);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXDestroyFaceMgr(IntPtr hFaceMgr);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetFaceRegionPos(IntPtr hFaceMgr, IntPtr hImage, out FACEPOS pPos, out uint pnCount);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXCreateFaceFeature(IntPtr hFaceMgr, IntPtr hImage, out FACEPOS pPos, out IntPtr phFaceFeature);

        [DllImport("ZXFace.dll")]
        private static extern uint ZXGetFaceFeatureSimilarity(IntPtr hFaceMgr, IntPtr hFaceFeature1, IntPtr hFaceFeature2, out double pResult);

        public ZXFace()
        {
            m_disposed = false;
            // The library is started before the manager is created, and Dispose undoes them in
            // reverse order.
            ZXInitSdk();
            ZXCreateFaceMgr(out m_hFaceMgr);
        }

        ~ZXFace()
        {
            // Releases native state when the object is collected without Dispose; after an
            // explicit Dispose the flag makes this return at once.
            Dispose();
        }

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            ZXDestroyFaceMgr(m_hFaceMgr);
            ZXDeinitSdk();
        }

        public int CompareFile(string file1, string file2, out float score)
        {
            // hImage2 and both feature handles start at zero, so the cleanup below can pass them
            // even when the step that sets them never ran.
            IntPtr hImage1, hImage2 = IntPtr.Zero;
            // The first step that fails gives its code, and the steps after it are not taken.
            uint errorCode = ZXLoadImage(file1, ZX_IMG_TYPE_COLOR, out hImage1);
            if (errorCode == ZX_ERR_SUCCESS) errorCode = ZXLoadImage(file2, ZX_IMG_TYPE_COLOR, out hImage2);

            IntPtr hFeature1 = IntPtr.Zero, hFeature2 = IntPtr.Zero;
            FACEPOS position1, position2;
            // Feature creation also writes each face's position, which this method does not use
            // further.
            if (errorCode == ZX_ERR_SUCCESS) errorCode = ZXCreateFaceFeature(m_hFaceMgr, hImage1, out position1, out hFeature1);
            if (errorCode == ZX_ERR_SUCCESS) errorCode = ZXCreateFaceFeature(m_hFaceMgr, hImage2, out position2, out hFeature2);

            double similarity = 0;
            // Similarity stays 0 if any earlier step failed, so a non-zero return comes with a
            // score of 0.
            if (errorCode == ZX_ERR_SUCCESS) errorCode = ZXGetFaceFeatureSimilarity(m_hFaceMgr, hFeature1, hFeature2, out similarity);

            // All four releases run on every path, the features before the images they were built
            // from.
            ZXDestroyBuffer(hFeature1);
            ZXDestroyBuffer(hFeature2);
            ZXDestroyImage(hImage1);
            ZXDestroyImage(hImage2);

            score = (float)similarity;
            // The native uint status as an int: 0 means success, and the other ZX_ERR_ values name
            // the failure.
            return (int)errorCode;
        }
    }
}
