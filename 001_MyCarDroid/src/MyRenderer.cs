using System;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace MyCar.Droid
{
	public class MyRenderer : Java.Lang.Object, GLSurfaceView.IRenderer
	{
		Line line;

		/// <summary>
		/// Relies on OnSurfaceCreated having created the line.
		/// </summary>
		public void OnDrawFrame(IGL10 gl)
		{
			// Clear Screen And Depth Buffer
			gl.GlClear(GL10.GlColorBufferBit | GL10.GlDepthBufferBit);

			// Reset The Modelview Matrix
			gl.GlMatrixMode(GL10.GlModelview);
			gl.GlLoadIdentity();

			//Set view
			GLU.GluLookAt(gl, 0, 0, -3, 0, 0, 0, 0, 1, 0);

			// Draw line
			line.draw(gl);
		}

		public void OnSurfaceChanged(IGL10 gl, int width, int height)
		{
			// Adjust The Viewport To Be Based On The Actual Width And Height
			gl.GlViewport(0, 0, width, height);

			// Setup Perspective
			float aspectRatio = (float)width / (float)height;
			gl.GlMatrixMode(GL10.GlProjection);
			gl.GlLoadIdentity();
			// Near plane 3, far plane 7, matching the eye at z = -3. For 1080x1920, aspectRatio is
			// 0.5625, so x spans ±0.5625 at the near plane.
			gl.GlFrustumf(-aspectRatio, aspectRatio, -1, 1, 3, 7);
		}

		public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
		{
			// Set the background color to black ( rgba ).
			gl.GlClearColor(0f, 0f, 0f, 1f);
			// Created with the surface; OnDrawFrame uses it without a null check.
			line = new Line();
		}
	}
}
