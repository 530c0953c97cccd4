// Stands in for the framework's own resources and Android.Media, Android.Provider and Android.Opengl.
using Android.Content;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Android
{
	// the framework layouts the part names: a TextView with the id text1, built in (see Resources.Xml)
	public sealed class Resource
	{
		public sealed class Layout
		{
			public const int SimpleListItem1 = 17367043, SimpleSpinnerDropDownItem = 17367049;
		}
		public sealed class Id
		{
			public const int Text1 = 16908308;
		}
	}
}

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		public ExifInterface(string filename) { }
		public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
	}
}

namespace Android.Provider
{
	public sealed class Settings : Java.Lang.Object { }
	public sealed class MediaStore : Java.Lang.Object
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
		public sealed class Images : Java.Lang.Object
		{
			public sealed class Media : Java.Lang.Object
			{
				public static Android.Graphics.Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url) => Android.Graphics.Bitmap.CreateBitmap(640, 480, Android.Graphics.Bitmap.Config.Argb8888);
			}
		}
	}
}

namespace Android.Opengl
{
	public class GLSurfaceView : Android.Views.View
	{
		public GLSurfaceView(Context context) : base(context) { }
		public interface IRenderer
		{
			void OnDrawFrame(IGL10 gl);
			void OnSurfaceChanged(IGL10 gl, int width, int height);
			void OnSurfaceCreated(IGL10 gl, EGLConfig config);
		}
	}
	public class GLU : Java.Lang.Object
	{
		public static void GluLookAt(IGL10 gl, float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ) { }
	}
}

// a namespace two of the part's files open with a using; nothing is taken from it
namespace Android.Helpers
{
	internal static class NamespaceMarker { }
}
