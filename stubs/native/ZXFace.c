/*
 * Stand-in for ZXFace.dll, the vendor's face engine that src/ZXFace.cs wraps. It finds no faces:
 * the whole image stands for the face, its 16 x 16 grey thumbnail is the feature, and two features
 * are as similar as 1 minus the mean difference of their grey levels (0..1), the measure the
 * stand-in CloudEye server (stubs/StandInServices) scores with. Images are decoded with stb_image.
 */
#include <stdio.h>
#include <stdlib.h>
#include <math.h>
#define STB_IMAGE_IMPLEMENTATION
#include <stb_image.h>

#define ZX_ERR_SUCCESS 0
#define ZX_ERR_INVALID_HANDLE 2
#define ZX_ERR_INVALID_DATA 3
#define FEATURE_SIDE 16

typedef struct { int left, top, right, bottom; } RECT;
typedef struct { unsigned int nAngle; RECT rcRegion; } FACEPOS;
typedef struct { int width, height; unsigned char *grey; } Image;

__declspec(dllexport) unsigned int ZXInitSdk(void) { return ZX_ERR_SUCCESS; }

__declspec(dllexport) unsigned int ZXDeinitSdk(void) { return ZX_ERR_SUCCESS; }

__declspec(dllexport) unsigned int ZXCreateFaceMgr(void **faceMgr)
{
    *faceMgr = calloc(1, 1);
    return ZX_ERR_SUCCESS;
}

__declspec(dllexport) unsigned int ZXDestroyFaceMgr(void *faceMgr)
{
    free(faceMgr);
    return ZX_ERR_SUCCESS;
}

__declspec(dllexport) unsigned int ZXLoadImage(const wchar_t *fileName, unsigned int type, Image **image)
{
    FILE *file = _wfopen(fileName, L"rb");
    unsigned char *grey = NULL;
    int width, height, channels;
    *image = NULL;
    if (file)
    {
        grey = stbi_load_from_file(file, &width, &height, &channels, 1);
        fclose(file);
    }
    if (!grey)
        return ZX_ERR_INVALID_DATA;
    *image = malloc(sizeof(Image));
    (*image)->width = width;
    (*image)->height = height;
    (*image)->grey = grey;
    return ZX_ERR_SUCCESS;
}

__declspec(dllexport) unsigned int ZXDestroyImage(Image *image)
{
    if (image)
    {
        stbi_image_free(image->grey);
        free(image);
    }
    return ZX_ERR_SUCCESS;
}

/* The feature: the mean grey level (0..1) of each cell of a 16 x 16 grid laid over the image. */
__declspec(dllexport) unsigned int ZXCreateFaceFeature(void *faceMgr, Image *image, FACEPOS *pos, double **feature)
{
    *feature = NULL;
    if (!image)
        return ZX_ERR_INVALID_HANDLE;
    pos->nAngle = 0;
    pos->rcRegion.left = pos->rcRegion.top = 0;
    pos->rcRegion.right = image->width;
    pos->rcRegion.bottom = image->height;
    *feature = malloc(FEATURE_SIDE * FEATURE_SIDE * sizeof(double));
    for (int row = 0; row < FEATURE_SIDE; row++)
        for (int column = 0; column < FEATURE_SIDE; column++)
        {
            int top = row * image->height / FEATURE_SIDE, bottom = (row + 1) * image->height / FEATURE_SIDE;
            int left = column * image->width / FEATURE_SIDE, right = (column + 1) * image->width / FEATURE_SIDE;
            double sum = 0;
            if (bottom <= top) bottom = top + 1;
            if (right <= left) right = left + 1;
            for (int y = top; y < bottom; y++)
                for (int x = left; x < right; x++)
                    sum += image->grey[(size_t)y * image->width + x];
            (*feature)[row * FEATURE_SIDE + column] = sum / ((bottom - top) * (right - left)) / 255;
        }
    return ZX_ERR_SUCCESS;
}

__declspec(dllexport) unsigned int ZXDestroyBuffer(void *buffer)
{
    free(buffer);
    return ZX_ERR_SUCCESS;
}

__declspec(dllexport) unsigned int ZXGetFaceFeatureSimilarity(void *faceMgr, const double *feature1, const double *feature2, double *result)
{
    double difference = 0;
    if (!feature1 || !feature2)
        return ZX_ERR_INVALID_HANDLE;
    for (int i = 0; i < FEATURE_SIDE * FEATURE_SIDE; i++)
        difference += fabs(feature1[i] - feature2[i]);
    *result = 1 - difference / (FEATURE_SIDE * FEATURE_SIDE);
    return ZX_ERR_SUCCESS;
}
