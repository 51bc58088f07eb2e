using System;
using System.Runtime.Serialization;

namespace Welvidor.IRTParams
{
	[Serializable, DataContract]

	public class Text : ICopyable<Text>
	{
		internal Text(string text)
		{
			DefaultText = text;
			TextID = string.Empty;
		}

		/// <summary>Create default empty texts that get unordered translations.</summary>
		public Text()
			: this(string.Empty)
		{
		}


		/// <summary>Specify the Referens id and the default text. This text will be given to the translator.</summary>
		/// <param name="id">Referens codeword for this text.</param>
		/// <param name="text">The default text.</param>
		public Text(string id, string text)
			: this(text)
		{
			TextID = id;
		}

		/// <summary>Not supported for texts; always throws.</summary>
		public override string ToString()
		{
			// String conversion of a Text always throws, so concatenating or interpolating a Text
			// fails at run time. Read the stored string through GetDefString instead.
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Only these three fields are copied, so the copy shares no state with the original.
		/// </summary>
		public Text DeepCopy() => new() { Align = Align, DefaultText = DefaultText, TextID = TextID };

		[DataMember]
		public int Align;

		[DataMember]
		internal string TextID;

		[DataMember]
		internal string DefaultText;

		internal string GetDefString() => DefaultText;
	}
}
