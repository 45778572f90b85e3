/*
 * Scales a shape vector by an amplitude and returns per-component offsets, either as a sinusoid of
 * time t or as the fixed peak profile.
 */
using System;

namespace MyModes
{
	[Serializable]
	public class Modes
	{
		public float alfa;
		public double[] mode;
		public float f;
		public double fr;
		public float y;
		public bool active;

		public Modes(float alfa, double[] mode, float f, double fr, float y)
		{
			this.alfa = alfa;
			this.mode = mode;
			this.f = f;
			this.fr = fr;
			this.y = y;
		}

		public double[] getOffset(double t)
		{
			double[] offset = new double[mode.Length];
			for(int j = 0; j < mode.Length; j++)
			{
				// With alfa 2, mode[j] 0.5, f 1, y 0 and t 0.25, this gives 2·0.5·sin(π/2) = 1.
				offset[j] = alfa * mode[j] * Math.Sin(2 * Math.PI * f * t + y);
			}
			return offset;
		}

		public double[] getModesCombImp()
		{
			double[] offset = new double[mode.Length];
			for(int j = 0; j < mode.Length; j++)
			{
				// This is the same scaling without the sine factor, so each entry is the largest
				// magnitude getOffset can reach.
				offset[j] = alfa * mode[j];
			}
			return offset;
		}
	}
}
