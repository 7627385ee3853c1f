/*
 * Reads the tab-separated fields of one log line in order, through a cursor that each read moves
 * on, parsing them as numbers, colours, flags or scene references.
 */
using System;

namespace PrisaZo.Utils
{
	public class LogLine
	{

		public LogLine(ConfigFile iParent, string iString)
		{
			mParent = iParent;
			mRemainingTokens = iString.Split('\t');
			mNextTokenIndex = 0;
		}

		public Colour ReadColour()
		{
			double r, g, b, a;

			// Four floats are read in red, green, blue, alpha order.
			r = ReadFloat(); g = ReadFloat(); b = ReadFloat(); a = ReadFloat();

			return Colour.fromRgba((float) r, (float) g, (float) b, (float) a);
		}

		public System.Drawing.Color ReadSystemColour()
		{
			int r, g, b, a;

			r = ReadInt(); g = ReadInt(); b = ReadInt(); a = ReadInt();

			// The tokens come in red, green, blue, alpha order, but FromArgb takes alpha first.
			return System.Drawing.Color.FromArgb(a, r, g, b);
		}

		public bool ReadBool()
		{
			return bool.Parse(NextToken());
		}
		public string ReadString()
		{
			return NextToken();
		}

		public float[] ReadFloatAry()
		{
			// A length token comes before the values, so the tokens 2, 0.5, 1 give {0.5, 1}.
			int aLength = ReadInt();
			float[] retVal = new float[aLength];
			for (int j = 0; j < aLength; j++)
			{
				retVal[j] = ReadFloat();
			}
			return retVal;
		}

		public int ReadInt()
		{
			return int.Parse(NextToken());
		}

		public float ReadFloat()
		{
			return float.Parse(NextToken());
		}

		public double ReadDouble()
		{
			return double.Parse(NextToken());
		}

		private string NextToken()
		{
			// Reading past the last token throws IndexOutOfRangeException.
			return mRemainingTokens[mNextTokenIndex++];
		}

		/// <summary>
		/// Parses the next token as a scene type and returns the deserialised drawable for that token.
		/// </summary>
		/// <returns>The next scene which has been parsed</returns>
		public Scenes.ADrawable ReadDrawable()
		{
			string type = ReadString();
			// Only a SET token is followed by a uid, which is resolved through the parent config
			// file; any other token yields null and consumes only itself.
			if (type.Equals("SET"))
			{
				return mParent.GetDrawableFromDeserialisedUid(ReadInt());
			}
			else
			{
				return null;
			}
		}
		
		private int mNextTokenIndex;
		private string[] mRemainingTokens;
		private ConfigFile mParent;
	}
}
