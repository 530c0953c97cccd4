using System;
using Java.Nio;
using Javax.Microedition.Khronos.Opengles;

namespace MyCar.Droid
{
	public class Square
	{
		static int COORDS_PER_VERTEX = 3;
		static float[] squareCoords = {
		-0.5f,  0.5f, 0.0f,   // top left
		-0.5f, -0.5f, 0.0f,   // bottom left
		 0.5f, -0.5f, 0.0f,   // bottom right
		 0.5f,  0.5f, 0.0f }; // top right

		/// <summary>
		/// Two triangles, 0-1-2 and 0-2-3, share the 0-2 diagonal.
		/// </summary>
		static short[] drawOrder = { 0, 1, 2, 0, 2, 3 }; // order to draw vertices

		readonly FloatBuffer vertexBuffer;
		readonly ShortBuffer drawListBuffer;

		// Set color with red, green, blue and alpha (opacity) values
		float[] color = { 0.2f, 0.70980394f, 0.8980392f, 1.0f };

		/// <summary>
		/// 12 floats × 4 = 48 bytes for vertices; 6 shorts × 2 = 12 bytes for indices.
		/// </summary>
		public Square()
		{
			// initialize vertex byte buffer for shape coordinates
			var bb = ByteBuffer.AllocateDirect(
				// (number of coordinate values * 4 bytes per float)
				squareCoords.Length * 4);
			// use the device hardware's native byte order
			bb.Order(ByteOrder.NativeOrder());

			// create a floating point buffer from the ByteBuffer
			vertexBuffer = bb.AsFloatBuffer();
			// add the coordinates to the FloatBuffer
			vertexBuffer.Put(squareCoords);
			// set the buffer to read the first coordinate
			vertexBuffer.Position(0);

			// initialize byte buffer for the draw list
			var dlb = ByteBuffer.AllocateDirect(
				// (# of coordinate values * 2 bytes per short)
				drawOrder.Length * 2);
			dlb.Order(ByteOrder.NativeOrder());
			drawListBuffer = dlb.AsShortBuffer();
			drawListBuffer.Put(drawOrder);
			drawListBuffer.Position(0);
		}


		/// <summary>
		/// The index type GlUnsignedShort matches the ShortBuffer of 6 indices.
		/// </summary>
		public void draw(IGL10 gl)
		{
			// Enable vertex
			gl.GlEnableClientState(GL10.GlVertexArray);

			// Set color for drawing the triangle
			gl.GlColor4f(color[0], color[1], color[2], color[3]);

			// Prepare the coordinate data
			gl.GlVertexPointer(COORDS_PER_VERTEX, GL10.GlFloat, 0, vertexBuffer);

			//Draw the vertices as triangles, based on the Index Buffer information
			gl.GlDrawElements(GL10.GlTriangles, drawOrder.Length,
				GL10.GlUnsignedShort, drawListBuffer);

			// Disable vertex
			gl.GlDisableClientState(GL10.GlVertexArray);
		}
	}
}
