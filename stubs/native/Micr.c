/*
 * Stand-in for Micr.dll, the vendor's cheque MICR reader that src/Micr.cs wraps. No MICR engine
 * can be had here, so this one finds no code line on any image and keeps no model.
 */
__declspec(dllexport) void micr(const char *filename, char *result) { result[0] = '\0'; }

__declspec(dllexport) void selectModel(const char *folder) {}
