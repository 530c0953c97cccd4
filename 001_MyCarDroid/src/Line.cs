using Java.Nio;
using Javax.Microedition.Khronos.Opengles;

namespace MyCar.Droid
{
	public class Line
	{
		private float[] vertices = { -0.5f, -0.5f, 0f, 0.5f, 0.5f, 0f };


		private FloatBuffer vertexFloatBuffer;

		public Line()
		{
			// Direct buffer of 4 bytes per float: 6 floats take 24 bytes.
			var vbb = ByteBuffer.AllocateDirect(vertices.Length * 4);
			vbb.Order(ByteOrder.NativeOrder());// use the device hardware's native byte order
			vertexFloatBuffer = vbb.AsFloatBuffer(); // create a floating point buffer from the ByteBuffer
			vertexFloatBuffer.Put(vertices);    // add the coordinates to the FloatBuffer
			// Rewound so GL reads from the first coordinate.
			vertexFloatBuffer.Position(0);
		}

		public void draw(IGL10 gl)
		{
			// Enable vertex
			gl.GlEnableClientState(GL10.GlVertexArray);

			// Opaque green, 4-pixel-wide line.
			gl.GlColor4f(0.0f, 1.0f, 0.0f, 1.0f);
			gl.GlLineWidth(4.0f);

			gl.GlVertexPointer(3, GL10.GlFloat, 0, vertexFloatBuffer);
			gl.GlDrawArrays(GL10.GlLineStrip, 0, vertices.Length / 3);

			// Disable vertex
			gl.GlDisableClientState(GL10.GlVertexArray);
		}
	}
}
