/*
 * Works directly on the memory layouts of native MFC, GDI+ and C++ library objects, reading and
 * writing fields at fixed byte offsets. It covers checked wide-character copies that turn
 * wmemcpy_s result codes into MFC exceptions, zero-initialised vectors, and an owning pointer to
 * an AdjustForRTL object whose deletion resets the world transform of the Graphics it refers to.
 * It also has thin GDI+ and GDI wrappers and colour packing between ARGB and COLORREF. GDI+
 * wrappers record a non-zero Status in the wrapper's last-status field as well as returning it.
 * The button, check box and combo box handlers take the window handle from offset 32 of the
 * control object and repaint after state changes.
 */
using System.Runtime.InteropServices;

using HPCPlugin;
using std;
using ATL;
using Gdiplus;

 internal unsafe partial class Module1
{
	/// <summary>
	/// Copies _N wide characters from _S2 into the _N1-character buffer _S1 through wmemcpy_s and
	/// maps its result code. 0 and 80 return quietly, and 12 raises a memory exception. 22, 34 or
	/// any code not listed raises an invalid-argument exception.
	/// </summary>
	internal static void CheckedWmemcpy(char* _S1, uint _N1, char* _S2, uint _N)
	{
		switch (wmemcpy_s(_S1, _N1, _S2, _N))
		{
		case 0:
		{
			return;
		}
		case 12:
		{
			AfxThrowMemoryException();
			return;
		}
		case 22:
		{
			AfxThrowInvalidArgException();
			return;
		}
		case 34:
		{
			AfxThrowInvalidArgException();
			return;
		}
		case 80:
		{
			return;
		}
		}
		AfxThrowInvalidArgException();
	}

	/// <summary>
	/// Does the same copy with the same result-code mapping as CheckedWmemcpy, but a source length
	/// of -1 means the source is measured first. The count runs to the first zero character and
	/// adds one, so the terminator is copied too. For "abc" the scan stops after 3 characters and 4
	/// are copied. A null source gives a length of 1.
	/// </summary>
	internal static void ConvertToBaseType(char* pszDest, int nDestLength, char* pszSrc, int nSrcLength)
	{
		if (nSrcLength == -1)
		{
			int b;
			if (pszSrc == null)
			{
				b = 0;
			}
			else
			{
				char* a = pszSrc;
				// Testing the first character before the loop keeps an empty string at length 0,
				// so only its terminator is copied.
				if (*(short*)(pszSrc) != 0)
				{
                    do
                    {
                        a += 1;
                    }
					while(*(short*)(a) != 0);
					
				}
				b = (int)(a - pszSrc);
			}
			nSrcLength = b + 1;
		}
        // A negative source length becomes a very large uint here, so wmemcpy_s sees it as an
        // oversized count; a negative destination length becomes a very large buffer size.
        switch (wmemcpy_s(pszDest, (uint)nDestLength, pszSrc, (uint)nSrcLength))
        {
            case 0:
                {
                    return;
                }
            case 12:
                {
                    AfxThrowMemoryException();
                    return;
                }
            case 22:
                {
                    AfxThrowInvalidArgException();
                    return;
                }
            case 34:
                {
                    AfxThrowInvalidArgException();
                    return;
                }
            case 80:
                {
                    return;
                }
        }
        AfxThrowInvalidArgException();
    }

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsShared(CStringData* a)
	{
		// True only when the int at offset 12 of the header is 2 or more.
		return *(int*)((byte*)a + 12) > 1;
	}

	internal static void* CStringDataData(CStringData* a)
	{
		// The character buffer starts right after the 16-byte header, at the returned address.
		return (byte*)a + 16;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool dfp(CPluginAPI* a, uint id)
	{
		return false;
	}

	internal static void dfq(CPluginAPI* a, uint id)
	{
	}

	internal static allocator_UnknownElement* ConstructVectorWrapAllocator(allocator_UnknownElement* a)
	{
		return a;
	}

	internal static _Wrap_alloc_UnknownElement* ConstructVectorAllocator(_Wrap_alloc_UnknownElement* a)
	{
		return a;
	}

	/// <summary>
	/// Each of these vector constructors clears the three 4-byte slots at offsets 0, 4 and 8,
	/// leaving a vector with no storage attached. The allocator wrappers above keep no state and
	/// just return their argument.
	/// </summary>
	internal static _Vector_val_UnknownElement* ConstructVectorPointers(_Vector_val_UnknownElement* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		return a;
	}

	internal static _Compressed_pair_UnknownElement* ConstructVectorPair(_Compressed_pair_UnknownElement* a, _Zero_then_variadic_args_t A_0)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		return a;
	}

	internal static _Vector_alloc_UnknownElement* ConstructVectorStorage(_Vector_alloc_UnknownElement* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		return a;
	}

	internal static vector_UnknownElement* ConstructVector(vector_UnknownElement* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		return a;
	}

	internal static void DestroyVector(vector_UnknownElement* a)
	{
		// Cleanup of the storage is left entirely to VectorTidy on the same object.
		VectorTidy(a);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsWindowRTL(HWND__* hwnd)
	{
		// Reads the extended style (index -20, GWL_EXSTYLE) and tests 0x400000 (WS_EX_LAYOUTRTL).
		// An invalid handle yields false without querying the style.
		return IsWindow(hwnd) != 0 && (GetWindowLongW(hwnd, -20) & 4194304U) != 0;
	}

	/// <summary>
	/// When the int at offset 0 is non-zero, resets the world transform of the Graphics whose
	/// pointer sits at offset 4. A failing status is stored in that Graphics' status field rather
	/// than thrown. Nothing is freed here, unlike DeleteAdjustForRTL.
	/// </summary>
	internal static void DestroyAdjustForRTL(AdjustForRTL* a)
	{
		if (*(int*)a != 0)
		{
			Status b;
			Gdiplus.Graphics* c = *(Gdiplus.Graphics**)((byte*)a + 4);
			b = GdipResetWorldTransform(*(GpGraphics**)c);
			if (b != 0)
			{
				*(int*)((byte*)c + 4) = (int)b;
			}
		}
	}

	internal static void DestroyUniquePtr(unique_ptr* a)
	{
		// An empty owner holds a null pointer and deletes nothing.
		AdjustForRTL* b = *(AdjustForRTL**)a;
		if (b != null)
		{
			DeleteAdjustForRTL(b, 1U);
		}
	}

	internal static unique_ptr* UniquePtrMoveAssign(unique_ptr* a, unique_ptr* _Right)
	{
		// Skips all work when both arguments are the same owner.
		if (a != _Right)
		{
			AdjustForRTL* b;
			AdjustForRTL* c = *(AdjustForRTL**)_Right;
			*(int*)_Right = 0;
			b = *(AdjustForRTL**)a;
			*(AdjustForRTL**)a = c;
			if (b != null)
			{
				DeleteAdjustForRTL(b, 1U);
			}
		}
		return a;
	}

	internal static unique_ptr* ConstructUniquePtr(unique_ptr* a)
	{
		*(int*)a = 0;
		return a;
	}

	internal static default_delete* UniquePtrGetDeleter(_Unique_ptr_base* a)
	{
		return (default_delete*)(a);
	}

	internal static void UniquePtrReset(unique_ptr* a, AdjustForRTL* _Ptr)
	{
		AdjustForRTL* b = *(AdjustForRTL**)a;
		*(AdjustForRTL**)a = _Ptr;
		if (b != null)
		{
			DeleteAdjustForRTL(b, 1U);
		}
	}

	internal static AdjustForRTL* UniquePtrRelease(unique_ptr* a)
	{
		// Hands the pointer to the caller without deleting it and leaves the owner empty. Freeing
		// it through DeleteAdjustForRTL then falls to the caller.
		AdjustForRTL* b = *(AdjustForRTL**)a;
		*(int*)a = 0;
		return b;
	}

	internal static AdjustForRTL* UniquePtrGet(unique_ptr* a)
	{
		return *(AdjustForRTL**)a;
	}

	internal static void DefaultDeleteInvoke(default_delete* a, AdjustForRTL* _Ptr)
	{
		if (_Ptr != null)
		{
			DeleteAdjustForRTL(_Ptr, 1U);
		}
	}

	/// <summary>
	/// Runs the same transform reset as DestroyAdjustForRTL, then frees the 8-byte object only when
	/// bit 0 of A_0 is set. Every caller in this code passes 1, and a is returned either way.
	/// </summary>
	internal static void* DeleteAdjustForRTL(AdjustForRTL* a, uint A_0)
	{
		if (*(int*)a != 0)
		{
			Status b;
			Gdiplus.Graphics* c = *(Gdiplus.Graphics**)((byte*)a + 4);
			b = GdipResetWorldTransform(*(GpGraphics**)c);
			if (b != 0)
			{
				*(int*)((byte*)c + 4) = (int)b;
			}
		}
		if ((A_0 & 1U) != 0U)
		{
			delete(a, 8U);
		}
		return a;
	}

	internal static default_delete* GetPairDeleter(_Compressed_pair_AdjustForRTL* a)
	{
		return (default_delete*)(a);
	}

	internal static AdjustForRTL** GetUniquePtrPointer(_Unique_ptr_base* a)
	{
		return (AdjustForRTL**)(a);
	}

	internal static AdjustForRTL** GetUniquePtrPointerConst(_Unique_ptr_base* a)
	{
		return (AdjustForRTL**)(a);
	}

	internal static AdjustForRTL** GetPairPointer(_Compressed_pair_AdjustForRTL* a)
	{
		return (AdjustForRTL**)(a);
	}

	internal static AdjustForRTL** GetPairPointerConst(_Compressed_pair_AdjustForRTL* a)
	{
		return (AdjustForRTL**)(a);
	}

	internal static default_delete* ForwardDeleter(default_delete* _Arg)
	{
		return _Arg;
	}

	internal static _Unique_ptr_base* ConstructUniquePtrBase(_Unique_ptr_base* a, AdjustForRTL* _Ptr)
	{
		*(AdjustForRTL**)a = _Ptr;
		return a;
	}

	internal static unique_ptr* ConstructUniquePtr(unique_ptr* a, AdjustForRTL* _Ptr)
	{
		*(AdjustForRTL**)a = _Ptr;
		return a;
	}

	internal static HWND__** ForwardWindowHandle(HWND__** _Arg)
	{
		return _Arg;
	}

	internal static Gdiplus.Graphics** ForwardGraphics(Gdiplus.Graphics** _Arg)
	{
		return _Arg;
	}

	internal static _Compressed_pair_AdjustForRTL* ConstructUniquePtrPair(_Compressed_pair_AdjustForRTL* a, _Zero_then_variadic_args_t __unnamed000, AdjustForRTL** b)
	{
		*(int*)a = *(int*)b;
		return a;
	}

	internal static AdjustForRTL** ForwardAdjustForRTL(AdjustForRTL** _Arg)
	{
		return _Arg;
	}

	internal static int GetObject(void* h, int c, void* pv)
	{
		return GetObjectW(h, c, pv);
	}

	/// <summary>
	/// Graphics keeps its native handle at offset 0 and its last status at offset 4, while Image
	/// keeps its native handle at offset 4. A null image sends a null native pointer to GDI+. A
	/// non-zero status is recorded and returned, while success returns 0 and leaves the recorded
	/// status as it was.
	/// </summary>
	internal static Status DrawImage(Graphics* a, Image* image, int x, int y, int width, int height)
	{
		Status b;
		GpImage* c;
		if (image != null)
		{
			c = *(GpImage**)((byte*)image + 4);
		}
		else
		{
			c = null;
		}
		b = GdipDrawImageRectI(*(GpGraphics**)a, c, x, y, width, height);
		Status g;
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			g = b;
		}
		else
		{
			g = 0;
		}
		return g;
	}

	/// <summary>
	/// Reads the Rect as X, Y, Width, Height at offsets 0, 4, 8 and 12, then draws exactly like the
	/// overload taking those four values.
	/// </summary>
	internal static Status DrawImage(Graphics* a, Image* image, Rect* rect)
	{
		Status b;
		int h;
		int l;
		GpImage* c;
		int n;
		int p;
		Status g;
		p = *(int*)((byte*)rect + 12);
		n = *(int*)((byte*)rect + 8);
		l = *(int*)((byte*)rect + 4);
		h = *(int*)rect;
		if (image != null)
		{
			c = *(GpImage**)((byte*)image + 4);
		}
		else
		{
			c = null;
		}
		b = GdipDrawImageRectI(*(GpGraphics**)a, c, h, l, n, p);
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			g = b;
		}
		else
		{
			g = 0;
		}
		return g;
	}

	internal static byte GetAlpha(Color* a)
	{
		// With the colour packed as 0xAARRGGBB in a little-endian int, byte 3 is alpha; GetA reads
		// the same byte.
		return *(byte*)((byte*)a + 3);
	}

	internal static byte GetA(Color* a)
	{
		return *(byte*)((byte*)a + 3);
	}

	/// <summary>
	/// Unlike Graphics, Bitmap keeps its native handle at offset 4 and its last status at offset 8.
	/// The colour goes to GDI+ as its packed ARGB value.
	/// </summary>
	internal static Status SetPixel(Bitmap* a, int x, int y, Color* color)
	{
		uint g = *(uint*)color;
		var b = GdipBitmapSetPixel(*(GpBitmap**)((byte*)a + 4), x, y, g);
		Status c;
		if (b != 0)
		{
			*(int*)((byte*)a + 8) = (int)b;
			c = b;
		}
		else
		{
			c = 0;
		}
		return c;
	}

	internal static byte GetRed(Color* a)
	{
		// The low byte of the 16-bit value at offset 2 is byte 2, the red channel. Green and blue
		// come from shifting the whole int.
		return (byte)(*(short*)((byte*)a + 2));
	}

	internal static byte GetGreen(Color* a)
	{
		return (byte)(*(int*)a >> 8);
	}

	internal static byte GetBlue(Color* a)
	{
		return (byte)(*(int*)a);
	}

	internal static byte GetR(Color* a)
	{
		return (byte)(*(short*)((byte*)a + 2));
	}

	internal static byte GetG(Color* a)
	{
		return (byte)(*(int*)a >> 8);
	}

	internal static byte GetB(Color* a)
	{
		return (byte)(*(int*)a);
	}

	/// <summary>
	/// Reorders 0xAARRGGBB into a COLORREF laid out as 0x00BBGGRR, dropping alpha. For example,
	/// 0xFF102030 has R 0x10, G 0x20 and B 0x30, and returns 0x00302010.
	/// </summary>
	internal static uint ToCOLORREF(Color* a)
	{
		uint b = *(uint*)a;
		return (((byte)(b >> 8) | (uint)((uint)(byte)b << 8)) << 8 | (byte)(b >> 16));
	}

	internal static void SetColorValue(Color* a, uint argb)
	{
		*(int*)a = (int)argb;
	}

	internal static Color* ConstructColor(Color* a)
	{
		*(int*)a = -16777216;
		return a;
	}

	internal static HINSTANCE__* AfxGetInstanceHandle()
	{
		// The instance handle is read from offset 8 of the module state.
		return *(HINSTANCE__**)((byte*)AfxGetModuleState() + 8);
	}

	/// <summary>
	/// Stores the handle at offset 4, the slot the DrawImage overloads read from.
	/// </summary>
	internal static void SetNativeImage(Image* a, GpImage* nativeImage)
	{
		*(GpImage**)((byte*)a + 4) = nativeImage;
	}

	internal static Status ResetTransform(Graphics* a)
	{
		var b = GdipResetWorldTransform(*(GpGraphics**)a);
		Status c;
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			c = b;
		}
		else
		{
			c = 0;
		}
		return c;
	}

	internal static Status ScaleTransform(Graphics* a, float sx, float sy, MatrixOrder order)
	{
		// order decides whether the scale is prepended or appended to the existing world
		// transform; TranslateTransform uses it the same way.
		var b = GdipScaleWorldTransform(*(GpGraphics**)a, sx, sy, order);
		Status c;
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			c = b;
		}
		else
		{
			c = 0;
		}
		return c;
	}

	internal static Status TranslateTransform(Graphics* a, float dx, float dy, MatrixOrder order)
	{
		var b = GdipTranslateWorldTransform(*(GpGraphics**)a, dx, dy, order);
		Status c;
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			c = b;
		}
		else
		{
			c = 0;
		}
		return c;
	}

	internal static CRuntimeClass* ButtonGetBaseClass()
	{
		return CButtonGetThisClass();
	}

	internal static AFX_MSGMAP* ButtonGetMessageMap(COneHPButton* a)
	{
		return ButtonGetThisMessageMap();
	}

	/// <summary>
	/// Enables or disables the window, then repaints at once through a window DC that is released
	/// before returning. The result is whatever CWndEnableWindow returned. The CDC's output HDC is
	/// read at offset 4.
	/// </summary>
	internal static int ButtonEnableWindow(COneHPButton* a, int bEnable)
	{
		int c;
		c = CWndEnableWindow((CWnd*)a, bEnable);
		CDC* pDC = CDCFromHandle(GetDC(*(HWND__**)((byte*)a + 32)));
		ButtonPaint(a, pDC);
		ReleaseDC(*(HWND__**)((byte*)a + 32), *(HDC__**)((byte*)pDC + 4));
		return c;
	}

	internal static int ButtonOnMouseLeave(COneHPButton* a, uint wparam, int lparam)
	{
		*(int*)((byte*)a + 216) = 0;
		InvalidateRect(*(HWND__**)((byte*)a + 32), null, 0);
		return 0;
	}

	internal static uint ButtonOnGetDlgCode(COneHPButton* a)
	{
		int b;
		if (*(int*)((byte*)a + 224) == 0)
		{
			b = 32;
		}
		else
		{
			b = 16;
		}
		// 8192 is 0x2000 (DLGC_BUTTON). It is combined with 16 (DLGC_DEFPUSHBUTTON) or 32
		// (DLGC_UNDEFPUSHBUTTON), depending on the field at offset 224.
		return (uint)(b | 8192);
	}

	/// <summary>
	/// Shrinks each side by passing negated amounts to InflateRect. For example, (0,0,100,50) with
	/// x 2 and y 3 becomes (2,3,98,47).
	/// </summary>
	internal static void DeflateRect(CRect* a, int x, int y)
	{
		InflateRect((tagRECT*)a, -x, -y);
	}

	internal static void Invalidate(CWnd* a, int bErase)
	{
		InvalidateRect(*(HWND__**)((byte*)a + 32), null, bErase);
	}

	/// <summary>
	/// Works on the GDI+ Rect form: the origin moves back by dx and dy, and the size grows by twice
	/// each. X 10, Y 10, W 20, H 20 with dx 2 and dy 3 gives 8, 7, 24, 26.
	/// </summary>
	internal static void Inflate(Rect* a, int dx, int dy)
	{
        *(int*)a -= dx;
        *(int*)((byte*)a + 4) -= dy;
        *(int*)((byte*)a + 8) += dx << 1;
        *(int*)((byte*)a + 12) += dy << 1;
    }

	internal static CWnd* CWndGetFocus()
	{
		return CWndFromHandle(GetFocus());
	}

	internal static RectF* ConstructRectF(RectF* a, float x, float y, float width, float height)
	{
		*(float*)a = x;
		*(float*)((byte*)a + 4) = y;
		*(float*)((byte*)a + 8) = width;
		*(float*)((byte*)a + 12) = height;
		return a;
	}

	internal static PointF* ConstructPointF(PointF* a, float x, float y)
	{
		*(float*)a = x;
		*(float*)((byte*)a + 4) = y;
		return a;
	}

	internal static void DestroyStringFormat(StringFormat* a)
	{
		GdipDeleteStringFormat(*(GpStringFormat**)a);
	}

	/// <summary>
	/// Clears the native pointer first, then GdipCreateStringFormat writes the new handle into
	/// offset 0 and its status is kept at offset 4. The object is built even when creation fails,
	/// and DestroyStringFormat deletes whatever handle sits at offset 0.
	/// </summary>
	internal static StringFormat* ConstructStringFormat(StringFormat* a, int formatFlags, ushort language)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = (int)GdipCreateStringFormat(formatFlags, language, (GpStringFormat**)a);
		return a;
	}

	internal static void DestroyFont(Font* a)
	{
		GdipDeleteFont(*(GpFont**)a);
	}

	internal static void SetNativeFont(Font* a, GpFont* Font)
	{
		*(GpFont**)a = Font;
	}

	internal static void DestroyFontFamily(FontFamily* a)
	{
		GdipDeleteFontFamily(*(GpFontFamily**)a);
	}

	/// <summary>
	/// Follows the same pattern as ConstructStringFormat. A collection's native handle is read at
	/// its offset 4, and a null collection passes null.
	/// </summary>
	internal static FontFamily* ConstructFontFamily(FontFamily* a, char* name, FontCollection* fontCollection)
	{
		GpFontCollection* b;
		*(int*)a = 0;
		if (fontCollection != null)
		{
			b = *(GpFontCollection**)((byte*)fontCollection + 4);
		}
		else
		{
			b = null;
		}
		*(int*)((byte*)a + 4) = (int)GdipCreateFontFamilyFromName(name, b, (GpFontFamily**)a);
		return a;
	}

	internal static int CWndReleaseDC(CWnd* a, CDC* pDC)
	{
		return ReleaseDC(*(HWND__**)((byte*)a + 32), *(HDC__**)((byte*)pDC + 4));
	}

	internal static CDC* CWndGetDC(CWnd* a)
	{
		return CDCFromHandle(GetDC(*(HWND__**)((byte*)a + 32)));
	}

	/// <summary>
	/// The right edge is X plus Width, so X 8 with Width 24 gives 32. GetBottom does the same with
	/// Y and Height.
	/// </summary>
	internal static int GetRight(Rect* a)
	{
        return *(int*)((byte*)a + 8) + *(int*)a;
    }

	internal static int GetBottom(Rect* a)
	{
        return *(int*)((byte*)a + 12) + *(int*)((byte*)a + 4);
    }

	/// <summary>
	/// Builds 0xFFRRGGBB with alpha forced to 255. For example, r 0x10, g 0x20 and b 0x30 give
	/// 0xFF102030.
	/// </summary>
	internal static Color* ConstructColor(Color* a, byte r, byte g, byte b)
	{
		*(int*)a = ((((r | unchecked((int)0xFFFFFF00)) << 8) | g) << 8) | b;
		return a;
	}

	internal static Status DrawImage(Graphics* a, Image* image, Point* destPoints, int count)
	{
		// Only counts of 3 and 4 reach GdipDrawImagePointsI. Any other count records
		// InvalidParameter in the status field and returns it without calling GDI+.
		switch (count)
		{
		case 3:
		case 4:
			Status b;
			Status g;
			GpImage* c;
			if (image != null)
			{
				c = *(GpImage**)((byte*)image + 4);
			}
			else
			{
				c = null;
			}
			b = GdipDrawImagePointsI(*(GpGraphics**)a, c, destPoints, count);
			if (b != 0)
			{
				*(int*)((byte*)a + 4) = (int)b;
				g = b;
			}
			else
			{
				g = 0;
			}
			return g;
		}
		*(int*)((byte*)a + 4) = (int)Status.InvalidParameter;
		return Status.InvalidParameter;
	}

	internal static Rect* ConstructEmptyRect(Rect* a)
	{
        *(int*)((byte*)a + 12) = 0;
        *(int*)((byte*)a + 8) = 0;
        *(int*)((byte*)a + 4) = 0;
        *(int*)a = 0;
        return a;
    }

	internal static CRuntimeClass* CheckBoxGetBaseClass()
	{
		return CButtonGetThisClass();
	}

	internal static AFX_MSGMAP* CheckBoxGetMessageMap(COneHPCheckBox* a)
	{
		return CheckBoxGetThisMessageMap();
	}

	/// <summary>
	/// Runs the same enable-then-repaint sequence as ButtonEnableWindow, painting with
	/// CheckBoxPaint.
	/// </summary>
	internal static int CheckBoxEnableWindow(COneHPCheckBox* a, int bEnable)
	{
		int c;
		c = CWndEnableWindow((CWnd*)a, bEnable);
		CDC* pDC = CDCFromHandle(GetDC(*(HWND__**)((byte*)a + 32)));
		CheckBoxPaint(a, pDC);
		ReleaseDC(*(HWND__**)((byte*)a + 32), *(HDC__**)((byte*)pDC + 4));
		return c;
	}

	internal static void CheckBoxSetCheck(COneHPCheckBox* a, int nCheck)
	{
		// Any non-zero nCheck, indeterminate included, is cached as a checked
		// flag of 1 at offset 184, and CheckBoxOnGetCheck reads that flag.
		SendMessageW(*(HWND__**)((byte*)a + 32), BM_SETCHECK, (uint)nCheck, 0);
		*(sbyte*)((byte*)a + 184) = (sbyte)(nCheck == 0 ? 0 : 1);
		InvalidateRect(*(HWND__**)((byte*)a + 32), null, 0);
	}

	/// <summary>
	/// The output rect is zeroed, filled with the client area, then its left edge moves by -3 and
	/// every side shrinks by 2. For a (0,0,100,20) client this gives (-3,0,100,20), then
	/// (-1,2,98,18). In a right-to-left window the rect then shifts right by 1 with its width
	/// unchanged, giving (0,2,99,18).
	/// </summary>
	internal static CRect* CheckBoxGetContentRect(COneHPCheckBox* a, CRect* b)
	{
        *(int*)b = 0;
        *(int*)((byte*)b + 4) = 0;
        *(int*)((byte*)b + 8) = 0;
        *(int*)((byte*)b + 12) = 0;
        
        GetClientRect(*(HWND__**)((byte*)a + 32), (tagRECT*)b);
        *(int*)b += -3;
        InflateRect((tagRECT*)b, -2, -2);
        if (IsWindowRTL(*(HWND__**)((byte*)a + 32)))
        {
            int c;
            var g = *(int*)b;
            c = g + 1;
            *(int*)((byte*)b + 8) += c - g;
            *(int*)b = c;
        }
        return b;
    }

	internal static int CheckBoxOnMouseLeave(COneHPCheckBox* a, uint wparam, int lparam)
	{
		*(int*)((byte*)a + 180) = 0;
		InvalidateRect(*(HWND__**)((byte*)a + 32), null, 0);
		return 0;
	}

	internal static void CheckBoxDrawItem(COneHPCheckBox* a, tagDRAWITEMSTRUCT* A_0)
	{
	}

	/// <summary>
	/// Returning non-zero reports the background as erased, so no default erase runs; the combo box
	/// handler does the same.
	/// </summary>
	internal static int CheckBoxOnEraseBkgnd(COneHPCheckBox* a, CDC* pDC)
	{
		return 1;
	}

	internal static int CheckBoxOnSetCheck(COneHPCheckBox* a, uint wparam, int lparam)
	{
		CheckBoxSetCheck(a, (int)wparam);
		return 0;
	}

	internal static int CheckBoxOnGetCheck(COneHPCheckBox* a, uint wparam, int lparam)
	{
		// Reports only 0 or 1, so a state of 2 passed to CheckBoxSetCheck reads back as 1.
		return *(byte*)((byte*)a + 184) == 0 ? 0 : 1;
	}

	internal static int CRectWidth(CRect* a)
	{
        return *(int*)((byte*)a + 8) - *(int*)a;
    }

	/// <summary>
	/// Moves the rect horizontally while keeping its width. For example, left 10 and right 30 moved
	/// to x 50 gives left 50 and right 70.
	/// </summary>
	internal static void MoveToX(CRect* a, int x)
	{
        *(int*)((byte*)a + 8) += x - *(int*)a;
        *(int*)a = x;
    }

	internal static void CWndGetClientRect(CWnd* a, tagRECT* lpRect)
	{
		GetClientRect(*(HWND__**)((byte*)a + 32), lpRect);
	}

	internal static Status SetTextRenderingHint(Graphics* a, TextRenderingHint newMode)
	{
		var b = GdipSetTextRenderingHint(*(GpGraphics**)a, newMode);
		Status c;
		if (b != 0)
		{
			*(int*)((byte*)a + 4) = (int)b;
			c = b;
		}
		else
		{
			c = 0;
		}
		return c;
	}

	internal static PointF* ConstructPointF(PointF* a)
	{
		*(float*)((byte*)a + 4) = 0f;
		*(float*)a = 0f;
		return a;
	}

	/// <summary>
	/// Moves only the origin; Width and Height stay unchanged.
	/// </summary>
	internal static void Offset(Rect* a, int dx, int dy)
	{
		*(int*)a += dx;
		*(int*)((byte*)a + 4) += dy;
	}

	/// <summary>
	/// Does the inverse of ToCOLORREF with alpha set to 255, so COLORREF 0x00302010 gives
	/// 0xFF102030.
	/// </summary>
	internal static void SetFromCOLORREF(Color* a, uint rgb)
	{
		*(int*)a = (((((byte)rgb | unchecked((int)0xFFFFFF00)) << 8) | (byte)((uint)(ushort)rgb >> 8)) << 8) | (byte)(rgb >> 16);
	}

	internal static void CDCDrawFocusRect(CDC* a, tagRECT* lpRect)
	{
		DrawFocusRect(*(HDC__**)((byte*)a + 4), lpRect);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ComboBoxHasNoUppercaseStyle(COneHPComboBox* a)
	{
		// True when bit 13 of the value returned by CWndGetStyle is clear.
		return (byte)(~(CWndGetStyle((CWnd*)a) >> 13) & 1u) != 0;
	}

	internal static CRuntimeClass* ComboBoxGetBaseClass()
	{
		return CComboBoxGetThisClass();
	}

	internal static AFX_MSGMAP* ComboBoxGetMessageMap(COneHPComboBox* a)
	{
		return ComboBoxGetThisMessageMap();
	}

	/// <summary>
	/// Runs the base pre-subclass step first, then turns on tooltips for the control.
	/// </summary>
	internal static void ComboBoxPreSubclassWindow(COneHPComboBox* a)
	{
		CWndPreSubclassWindow((CWnd*)a);
		CWndEnableToolTips((CWnd*)a, 1);
	}

	/// <summary>
	/// Returns the client rect inset by 2 on the left, top and bottom and by 32 on the right. For a
	/// 200 by 24 client this is (2,2,168,22).
	/// </summary>
	internal static CRect* ComboBoxGetTextRect(COneHPComboBox* a, CRect* b)
	{
        *(int*)b = 0;
        *(int*)((byte*)b + 4) = 0;
        *(int*)((byte*)b + 8) = 0;
        *(int*)((byte*)b + 12) = 0;

        GetClientRect(*(HWND__**)((byte*)a + 32), (tagRECT*)b);

        *(int*)b += 2;
        *(int*)((byte*)b + 4) += 2;
        *(int*)((byte*)b + 8) += -32;
        *(int*)((byte*)b + 12) += -2;
        return b;
    }

	/// <summary>
	/// Returns the arrow area at the right edge. For a client right edge of 200 it spans 169 to 198
	/// with top 2 and bottom 22, beside the text rect that ends at 168.
	/// </summary>
	internal static CRect* ComboBoxGetArrowRect(COneHPComboBox* a, CRect* b)
	{
        *(int*)b = 0;
        *(int*)((byte*)b + 4) = 0;
        *(int*)((byte*)b + 8) = 0;
        *(int*)((byte*)b + 12) = 0;

        GetClientRect(*(HWND__**)((byte*)a + 32), (tagRECT*)b);
        var u = *(int*)((byte*)b + 8);
        *(int*)b = u - 31;
        *(int*)((byte*)b + 4) += 2;
        *(int*)((byte*)b + 8) = u - 2;
        *(int*)((byte*)b + 12) += -2;
        return b;
    }

	internal static HBRUSH__* ComboBoxOnCtlColor(COneHPComboBox* a, CDC* pDC, CWnd* pWnd, uint nCtlColor)
	{
		// Stock object 0 is WHITE_BRUSH, returned for every control colour request.
		return (HBRUSH__*)GetStockObject(0);
	}

	internal static int ComboBoxOnEraseBkgnd(COneHPComboBox* a, CDC* pDC)
	{
		return 1;
	}

	internal static int ComboBoxOnMouseLeave(COneHPComboBox* a, uint wparam, int lparam)
	{
		*(int*)((byte*)a + 148) = 0;
		InvalidateRect(*(HWND__**)((byte*)a + 32), null, 0);
		return 0;
	}

	internal static void ComboBoxMeasureItem(COneHPComboBox* a, tagMEASUREITEMSTRUCT* A_0)
	{
		*(int*)((byte*)A_0 + 16) = 20;
	}

	/// <summary>
	/// A null object selects a null handle; otherwise the handle at offset 4 of the GDI object is
	/// selected. The result of CDCSelectGdiObject is returned as is.
	/// </summary>
	internal static CGdiObject* CDCSelectObject(CDC* a, CGdiObject* pObject)
	{
		void* b;
		if (pObject == null)
		{
			b = null;
		}
		else
		{
			b = *(void**)((byte*)pObject + 4);
		}
		return CDCSelectGdiObject(*(HDC__**)((byte*)a + 4), b);
	}

	internal static int CDCBitBlt(CDC* a, int x, int y, int nWidth, int nHeight, CDC* pSrcDC, int xSrc, int ySrc, uint dwRop)
	{
		HDC__* b;
		// A null source DC passes a null HDC to BitBlt.
		if (pSrcDC == null)
		{
			b = null;
		}
		else
		{
			b = *(HDC__**)((byte*)pSrcDC + 4);
		}
		return BitBlt(*(HDC__**)((byte*)a + 4), x, y, nWidth, nHeight, b, xSrc, ySrc, dwRop);
	}

	internal static int CDCRectangle(CDC* a, tagRECT* lpRect)
	{
        // Unpacks left, top, right and bottom from the RECT at offsets 0, 4, 8 and 12.
        return Rectangle(*(HDC__**)((byte*)a + 4), *(int*)lpRect,*(int*) ((byte*)lpRect + 4),*(int*) ((byte*)lpRect + 8),*(int*) ((byte*)lpRect + 12));
    }

	internal static tagRECT* CRectToRectPointer(CRect* a)
	{
		return (tagRECT*)(a);
	}

	internal static int ExtTextOut(CDC* a, int x, int y, uint nOptions, tagRECT* lpRect, CStringT_MFC* str, int* lpDxWidths)
	{
		// Passes the string's length explicitly, so the count comes from the string object rather
		// than from a terminator.
		return ExtTextOutW(*(HDC__**)((byte*)a + 4), x, y, nOptions, lpRect, CSimpleStringTGetString((CSimpleStringT_MFC*)(str)),(uint) CSimpleStringTGetLength((CSimpleStringT_MFC*)(str)), lpDxWidths);
	}

	internal static int CDCPatBlt(CDC* a, int x, int y, int nWidth, int nHeight, uint dwRop)
	{
		return PatBlt(*(HDC__**)((byte*)a + 4), x, y, nWidth, nHeight, dwRop);
	}

	internal static int GetTextMetrics(HDC__* hdc, tagTEXTMETRICW* lptm)
	{
		return GetTextMetricsW(hdc, lptm);
	}

	/// <summary>
	/// Both text-metrics helpers query the HDC at offset 8, not the HDC at offset 4 used by the
	/// drawing helpers.
	/// </summary>
	internal static int CDCGetTextMetrics(CDC* a, tagTEXTMETRICW* lpMetrics)
	{
		return GetTextMetricsW(*(HDC__**)((byte*)a + 8), lpMetrics);
	}

	internal static int CDCGetAttribDCTextMetrics(CDC* a, tagTEXTMETRICW* lpMetrics)
	{
		return GetTextMetricsW(*(HDC__**)((byte*)a + 8), lpMetrics);
	}

	internal static int GetCurSel(CComboBox* a)
	{
		// Message 327 (0x147) is CB_GETCURSEL. It returns the selected index, or -1 (CB_ERR) when
		// nothing is selected.
		return SendMessageW(*(HWND__**)((byte*)a + 32), 327u, 0u, 0);
	}
}
