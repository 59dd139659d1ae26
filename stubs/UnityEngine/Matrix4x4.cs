// Stand-in for UnityEngine.Matrix4x4: a 4x4 float matrix for transforms (TRS, inverse, point/vector products).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Serializable]
	public struct Matrix4x4
	{
		// Row r, column c: m[r * 4 + c]; an inline array, so copies are independent values.
		[InlineArray(16)]
		struct Cells { float e; }

		Cells m;

		/// <summary>
		/// A column above 3 is not checked here and reads another cell (row 0, column 5 gives row
		/// 1, column 1), where Unity throws for it.
		/// </summary>
		public float this[int row, int col]
		{
			get { return m[row * 4 + col]; }
			set { m[row * 4 + col] = value; }
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 r = new Matrix4x4();
			r.m[0] = x.x; r.m[1] = y.x; r.m[2] = z.x; r.m[3] = pos.x;
			r.m[4] = x.y; r.m[5] = y.y; r.m[6] = z.y; r.m[7] = pos.y;
			r.m[8] = x.z; r.m[9] = y.z; r.m[10] = z.z; r.m[11] = pos.z;
			r.m[15] = 1f;
			return r;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float s = 0f;
					for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
					r.m[i * 4 + j] = s;
				}
			return r;
		}

		public static Vector4 operator *(Matrix4x4 a, Vector4 v)
		{
			return new Vector4(
				a[0, 0] * v.x + a[0, 1] * v.y + a[0, 2] * v.z + a[0, 3] * v.w,
				a[1, 0] * v.x + a[1, 1] * v.y + a[1, 2] * v.z + a[1, 3] * v.w,
				a[2, 0] * v.x + a[2, 1] * v.y + a[2, 2] * v.z + a[2, 3] * v.w,
				a[3, 0] * v.x + a[3, 1] * v.y + a[3, 2] * v.z + a[3, 3] * v.w);
		}

		// General inverse by Gauss-Jordan elimination; zero when singular.
		public Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
					a[i, 4 + i] = 1;
				}
				for (int c = 0; c < 4; c++)
				{
					int p = c;
					for (int i = c + 1; i < 4; i++) if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
					if (Math.Abs(a[p, c]) < 1e-12) return new Matrix4x4();
					for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
					double d = a[c, c];
					for (int j = 0; j < 8; j++) a[c, j] /= d;
					for (int i = 0; i < 4; i++)
					{
						if (i == c || a[i, c] == 0) continue;
						double f = a[i, c];
						for (int j = 0; j < 8; j++) a[i, j] -= f * a[c, j];
					}
				}
				Matrix4x4 r = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++) r.m[i * 4 + j] = (float)a[i, 4 + j];
				return r;
			}
		}
	}
}
