/*
 * Computes the mean and population standard deviation of a float array, dividing by the element
 * count. CalculateStandardDeviation calls Average, and both divide through SafeDivide.
 */
using System;

namespace Velbero.FT.Math
{
	/// <summary>
	/// Summary description for StdDevCalculator.
	/// </summary>
	public class StdDevCalculator
	{
		public StdDevCalculator()
		{
		}

		public static float CalculateStandardDeviation(float[] data)
		{
			float average = 0;
			float sum = 0;

			try
			{
				// A null array throws at data.Length, and the catch turns that into NaN.
				if(data.Length == 0)
					return 0;
				
				average = Average(data);
				
				if(average == float.NaN)
					return float.NaN;

				for(int i = 0; i< data.Length;i++)
				{
					sum += System.Convert.ToSingle(System.Math.Pow((data[i] - average),2));
				}

				// For {2, 4}: the mean is 3, the squared deviations sum to 2, 2 / 2 = 1, and the
				// result is 1.
				return System.Convert.ToSingle(System.Math.Sqrt(SafeDivide(sum ,data.Length)));
			}

			catch
			{
				return float.NaN;
			}
		}

		public static float Average(float[] data)
		{
			float sum = 0;
			
			try
			{
				for(int i = 0; i< data.Length;i++)
				{
					sum = sum + data[i];
				}
				return SafeDivide(sum , data.Length);
			}

			catch
			{
				return float.NaN;
			}
		}


		/// <summary>
		/// Returns 0 when either operand is 0, so an empty array averages to 0 instead of dividing
		/// by zero.
		/// </summary>
		static private float SafeDivide(float one, float two)
		{
			if(one == 0 || two ==0 )
				return 0;
			else
				return one/two;
		}

	}
}
