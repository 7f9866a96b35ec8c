/*
 * Huffman-codes single byte values with table-driven trees that are chosen by name, and an
 * unrecognised name falls back to the y tree. Encoding returns the code length in bits and keeps
 * the code itself in encodedValue, so getEncodedValue must be called after cmHuffmanEncode.
 * Decoding reads variable-width bit fields from the given BitStreamInputStream and keeps a
 * reference to it. getBitStream then sets that stream back to 8-bit fields, which means it needs
 * an earlier decode call.
 */
using System;
namespace ParseFile
{
	public class Huffman
	{
		private int encodedValue = 0;
		private BitStreamInputStream bitStream;
	
		public Huffman()
		{
		}

		/// <summary>
		/// Returns 0 for values above 0xFF, for values below a range's left bound, and for values
		/// that fall in a gap between ranges. In each of these cases encodedValue stays 0.
		/// </summary>
		public int cmHuffmanEncode(int iubValue, String tree)
		{
			encodedValue = 0;
			int length = 0;		
			int numBitsPerStep = 0;
			int leftValue = 0;
			int currentIndex = 0;
			byte[] encodeTree;
			if (tree == "gaubHeaderEncodeTree")	
				encodeTree = HuffmanTreeContainer_1_0.headerEncodeTree();
			else if (tree == "gaubXYHeaderEncodeTree")			
				encodeTree = HuffmanTreeContainer_1_0.xyHeaderEncodeTree(); 
			else if(tree == "gaubCNHeaderEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.cnHeaderEncodeTree();  
			else if(tree == "gaubDefaultEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.defEncodeTree();    
			else if(tree == "gaubForceEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.forceEncodeTree();     
			else if(tree == "gaubFFirstEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.ffirstEncodeTree();    
			else if(tree == "gaubTimeEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.timeEncodeTree();      
			else if(tree == "gaubXEncodeTree")
				encodeTree = HuffmanTreeContainer_1_0.xEncodeTree();  
			else 			
				encodeTree = HuffmanTreeContainer_1_0.yEncodeTree();            
				
			if (iubValue > 0xFF) 
			{				
				return 0;
			}
	
			// The tree starts with the entry width in bytes and the first range's left bound. Each
			// range is stored as a right bound followed by one entry per value in the range.
			numBitsPerStep = encodeTree[currentIndex] & 0xFF;
			currentIndex++;
			leftValue = encodeTree[currentIndex] & 0xFF;
			currentIndex++;
			while (iubValue > (encodeTree[currentIndex] & 0xFF)) 
			{
				// Skips the right bound byte and all entries of this range to reach the next
				// range's left bound.
				currentIndex += ((encodeTree[currentIndex] & 0xFF) - leftValue + 1) * 
					numBitsPerStep + 1;
				leftValue = encodeTree[currentIndex] & 0xFF;
				currentIndex++;
			}			
			if (leftValue > iubValue) 
			{				
				length = 0;
			} 
			else 
			{
				// Each entry holds numBitsPerStep-1 code bytes, most significant first, followed
				// by one length byte. With a width of 3, for example, two bytes form the code and
				// the third is its length.
				currentIndex += (iubValue - leftValue) * 
					numBitsPerStep + 1;
				numBitsPerStep--;
				for (; numBitsPerStep > 0; numBitsPerStep--) 
				{
					encodedValue = (encodedValue << 8) | 
						(encodeTree[currentIndex] & 0xFF);
					currentIndex++;				
				}
				length = encodeTree[currentIndex] & 0xFF;
			}
			return length;            
		}

		public int getEncodedValue() 
		{
			return encodedValue;
		}

		/// <summary>
		/// Each tree block holds a cumulative bit count, a symbol count minus one and the symbols.
		/// Each pass reads only the extra bits needed for the next level and extends both the read
		/// value and the level threshold. The loop stops once highValue falls below lowValue, which
		/// means the bits read so far form a complete code at that level.
		/// </summary>
		public sbyte cmHuffmanDecode(BitStreamInputStream input, String tree) 
		{
			int lastNumBitsPerStep = 0;
			int numBitsPerStep = 0;
			int highValue = 0;
			int lowValue = 0;
			int treeIndex = 0;
			long inputBits = 0;
			byte[] decodeTree;
			bitStream = input;
			if (tree == "gaubHeaderDecodeTree") 
			{
				decodeTree = HuffmanTreeContainer_1_0.headerDecodeTree();
			} 
			else
				if (tree == "gaubXYHeaderDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.xyHeaderDecodeTree(); 
			} 
			else
				if (tree == "gaubCNHeaderDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.cnHeaderDecodeTree();  
			} 
			else
				if (tree == "gaubForceDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.forceDecodeTree();     
			} 
			else
				if (tree == "gaubFFirstDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.ffirstDecodeTree();    
			} 
			else
				if (tree == "gaubTimeDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.timeDecodeTree();      
			} 
			else
				if (tree == "gaubXDecodeTree")
			{			
				decodeTree = HuffmanTreeContainer_1_0.xDecodeTree();         
			} 
			else
			{			
				decodeTree = HuffmanTreeContainer_1_0.yDecodeTree();         
			}

			while (decodeTree[treeIndex] != 0 && highValue >= lowValue) 
			{
				treeIndex += numBitsPerStep;
				numBitsPerStep = decodeTree[treeIndex] - lastNumBitsPerStep;
				lastNumBitsPerStep = decodeTree[treeIndex];
								
				lowValue <<= numBitsPerStep;
				lowValue += decodeTree[treeIndex+1] + 1;

				bitStream.setBitFieldSize(numBitsPerStep);
				inputBits=input.readBitField();
				highValue <<= numBitsPerStep;
				highValue += (int) inputBits;
				
				numBitsPerStep = decodeTree[treeIndex+1] + 3;
			}
			
			// Because highValue - lowValue is negative and at least minus the symbol count, this
			// lands on one of the symbols of the current level. Tree bytes above 127 come back as
			// negative sbyte values.
			treeIndex += highValue - lowValue + numBitsPerStep;
			return (sbyte)decodeTree[treeIndex];
		}

		public BitStreamInputStream getBitStream() 
		{
			bitStream.setBitFieldSize(8);
			return bitStream;
		}

	}
}
