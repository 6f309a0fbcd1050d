/*
 * Compares sql_variant values with each other or with a fixed-type column by reading the real type
 * stored in each variant header and handing the values to a comparer chosen for that concrete type
 * pair. Configure sizes a cache matrix with one slot per type pair. Compare rejects incompatible
 * sources, orders key columns by type family and collation, and then calls GetComparer, which
 * fetches or creates the delegate and binds it to the data after the header. CheckCompatibility
 * and the two Finalize methods use the same header lookup. Static tables, built once, map each
 * type to a dense index and to a sort family.
 */
using System;
using System.Data.SqlTypes;

using Devart.Compare;
using Devart.DbEntities.SQLServer;


namespace Devart.DataCompare.SQLServer
{
	internal sealed class SqlComparer_Variant : SqlValueComparer
	{
		/// <summary>
		/// Set by Configure from the declared column types; when true, the real type of each value
		/// is read from its variant header.
		/// </summary>
		private bool sourceIsVariant;
		private bool targetIsVariant;

		/// <summary>
		/// Row-major cache of delegate comparers indexed by source and target type index; a
		/// fixed-type side contributes a single row or column. GetComparer fills it on demand,
		/// including stubs for pairs that cannot be compared.
		/// </summary>
		private SqlValueComparer[] comparerMatrix;


		public override bool CanBeIncompatible
		{
			get
			{
				// Two variant columns accept any stored type on either side, so only a fixed-type
				// side can make a value incompatible.
				return !sourceIsVariant || !targetIsVariant;
			}
		}

		protected override void Configure()
		{
			sourceIsVariant = SourceTypeDesc.Type == SqlDataType.Variant;
			targetIsVariant = TargetTypeDesc.Type == SqlDataType.Variant;

			// Sizing example: variant against int needs DataTypeCount × 1 = 31 slots; variant
			// against variant needs 31 × 31 = 961.
			int srcCount = sourceIsVariant ? DataTypeCount : 1;
			int trgCount = targetIsVariant ? DataTypeCount : 1;
			comparerMatrix = new SqlValueComparer[srcCount * trgCount];
		}


		public override unsafe ValueCompareResult Compare()
		{
			unsafe
			{
				// Incompatible source value
				if (CanBeIncompatible && !CheckCompatibility())
				{
					// The result is returned before any header is read, so an incompatible source
					// is never ordered.
					return ValueCompareResult.Incompatible;
				};

				// The real types of the values
				SqlDataTypeDescriptor srcTypeDesc = SourceTypeDesc;
				if (sourceIsVariant)
				{
					// The descriptor passed by ref is overwritten with the type stored in the
					// value's header, replacing the declared Variant type.
					SqlSerializer_Variant.GetDataTypeDesc(sourcePointer, context.LeftValues, sourceOffset, ref srcTypeDesc);
				};

				SqlDataTypeDescriptor trgTypeDesc = TargetTypeDesc;
				if (targetIsVariant)
				{
					SqlSerializer_Variant.GetDataTypeDesc(targetPointer, context.RightValues, targetOffset, ref trgTypeDesc);
				};


				// Sorting by data type - only for key columns
				if (IsKey)
				{
					// Key ordering ranks the type family first: a lower chart value sorts first,
					// so a uniqueidentifier (0) is Less than any string (2). Types not in the
					// chart hold 255 and sort last.
					byte srcSortChart = VariantSortChart[(int)srcTypeDesc.Type];
					byte trgSortChart = VariantSortChart[(int)trgTypeDesc.Type];

					if (srcSortChart < trgSortChart)
					{
						return ValueCompareResult.Less;
					}
					else
						if (srcSortChart > trgSortChart)
						{
							return ValueCompareResult.Greater;
						}
						else
							if (srcSortChart == VariantSortChart[(int)SqlDataType.Char])
							{
								// Two string-family values are ordered by collation LCID, then
								// sort order, compare options and version; when all of these
								// match, control falls through to the value comparison. Values in
								// the same non-string family go straight to that comparison.
								Collation srcCollation = Collation.GetOrCreate(srcTypeDesc.Collation);
								Collation trgCollation = Collation.GetOrCreate(trgTypeDesc.Collation);

								if (srcCollation.Lcid < trgCollation.Lcid)
								{
									return ValueCompareResult.Less;
								}
								else
									if (srcCollation.Lcid > trgCollation.Lcid)
									{
										return ValueCompareResult.Greater;
									}
									else
										if (srcCollation.SortOrder < trgCollation.SortOrder)
										{
											return ValueCompareResult.Less;
										}
										else
											if (srcCollation.SortOrder > trgCollation.SortOrder)
											{
												return ValueCompareResult.Greater;
											}
											else
												if (srcCollation.CompareOptions < trgCollation.CompareOptions)
												{
													return ValueCompareResult.Less;
												}
												else
													if (srcCollation.CompareOptions > trgCollation.CompareOptions)
													{
														return ValueCompareResult.Greater;
													}
													else
														if (srcCollation.Version < trgCollation.Version)
														{
															return ValueCompareResult.Less;
														}
														else
															if (srcCollation.Version > trgCollation.Version)
															{
																return ValueCompareResult.Greater;
															};
							};
				};

				// Compare values of different data types
				SqlValueComparer valueComparer = GetComparer(ref srcTypeDesc, ref trgTypeDesc);

				// The delegate's Incompatible bit is cleared, so incompatibility is reported only
				// through the check at the top of this method.
				return valueComparer.Compare() & ~ValueCompareResult.Incompatible;
			}
		}

		private unsafe SqlValueComparer GetComparer(ref SqlDataTypeDescriptor srcTypeDesc, ref SqlDataTypeDescriptor trgTypeDesc)
		{
			// A fixed-type source always uses row 0, which matches the single row allocated in
			// Configure.
			int srcTypeIndex = 0;
			if (sourceIsVariant)
			{
				srcTypeIndex = DataTypeIndexes[(int)srcTypeDesc.Type];
			};
			int trgTypeIndex = 0;
			// trgOffset is the row stride: 1 when the target is fixed, DataTypeCount when it is
			// variant.
			int trgOffset = 1;
			if (targetIsVariant)
			{
				trgTypeIndex = DataTypeIndexes[(int)trgTypeDesc.Type];
				trgOffset = DataTypeCount;
			};

			// Row-major index into the matrix. For example, with both sides variant, source index
			// 3 and target index 2 give 3 * DataTypeCount + 2.
			int index = srcTypeIndex * trgOffset + trgTypeIndex;

			SqlValueComparer valueComparer = comparerMatrix[index];
			if (valueComparer == null)
			{
				// The selector receives the concrete descriptors, so it picks the comparer for the
				// real types, for example tinyint against int.
				valueComparer = SqlComparerSelector.SelectComparer(ColumnPair, IsKey, IsEqualityComparer, ref srcTypeDesc, ref trgTypeDesc);
				if (valueComparer == null)
				{
					// Types can't be compared
					if (IsKey || !targetIsVariant)
					{
						// For key columns, or when the target is fixed, a pair that cannot be
						// compared is reported as Incompatible; only a non-key variant target
						// reports it as Different. Either stub is cached, so the selector is not
						// asked again for this pair.
						valueComparer = new ValueComparerStub(ValueCompareResult.Incompatible);
					}
					else
					{
						valueComparer = new ValueComparerStub(ValueCompareResult.Different);
					};
				}
				else
				{
					// The delegate's pointers are moved past the variant header by an offset that
					// depends only on the concrete type, and its object-slot index is shifted by
					// one for each variant side. Binding happens only when the comparer is
					// created, and later rows reuse these pointers.
					byte* pCurrentValue1 = sourcePointer;
					if (sourceIsVariant)
					{
						pCurrentValue1 += SqlSerializer_Variant.GetValueDataOffset(srcTypeDesc.Type);
					};
					byte* pCurrentValue2 = targetPointer;
					if (targetIsVariant)
					{
						pCurrentValue2 += SqlSerializer_Variant.GetValueDataOffset(trgTypeDesc.Type);
					};
					valueComparer.Bind(this.context, pCurrentValue1, pCurrentValue2, sourceOffset + (sourceIsVariant ? 1 : 0), targetOffset + (targetIsVariant ? 1 : 0));
				};
				comparerMatrix[index] = valueComparer;
			}
			else
			{
				SqlValueComparer svValueComparer = valueComparer as SqlValueComparer;
				if (svValueComparer != null)
				{
					// A cached delegate is set up again with this row's descriptors, which can
					// differ in attributes such as collation while mapping to the same matrix
					// slot.
					svValueComparer.Setup(IsKey, IsEqualityComparer, ColumnPair, ref srcTypeDesc, ref trgTypeDesc);
				};
			};

			return valueComparer;
		}

		public override unsafe bool CheckCompatibility()
		{
			// The real type of the value
			SqlDataTypeDescriptor srcTypeDesc = SourceTypeDesc;
			if (sourceIsVariant)
			{
				SqlSerializer_Variant.GetDataTypeDesc(sourcePointer, context.LeftValues, sourceOffset, ref srcTypeDesc);
			};

			// A variant target imposes only size limits on a fixed-type source, and a variant
			// source is always accepted.
			if (targetIsVariant)
			{
				// Compare with variant: check if all target data are correct
				// Max length variant data is 8000 bytes
				if (!sourceIsVariant)
				{
					if (srcTypeDesc.Type == SqlDataType.Char || srcTypeDesc.Type == SqlDataType.VarChar || srcTypeDesc.Type == SqlDataType.Text)
					{
						// For single-byte string types, the stored byte length is halved before
						// the test: a length of 16000 passes as 8000 chars, and 16002 fails.
						return (SqlValueSerializer.GetDataLength(sourcePointer) >> 1) <= 8000;
					}
					else
						if (srcTypeDesc.Type == SqlDataType.NChar || srcTypeDesc.Type == SqlDataType.NVarChar || srcTypeDesc.Type == SqlDataType.NText
							|| srcTypeDesc.Type == SqlDataType.Binary || srcTypeDesc.Type == SqlDataType.VarBinary || srcTypeDesc.Type == SqlDataType.Image)
						{
							// Unicode and binary types are limited by their byte length: 8000
							// passes and 8001 fails. Every other type falls through and is
							// accepted.
							return SqlValueSerializer.GetDataLength(sourcePointer) <= 8000;
						};
				};

				return true;
			};

			// Compare to variant: check if all source data are correct
			SqlDataTypeDescriptor trgTypeDesc = TargetTypeDesc;

			// With a fixed target, the delegate for the concrete pair decides. A delegate that
			// cannot be incompatible passes without running its check. This call may also create,
			// bind and cache that delegate.
			SqlValueComparer valueComparer = GetComparer(ref srcTypeDesc, ref trgTypeDesc);

			return !valueComparer.CanBeIncompatible || valueComparer.CheckCompatibility();
		}


		internal override unsafe void FinalizeSource(bool storeData)
		{
			unsafe
			{
				// The real type of the value
				SqlDataTypeDescriptor srcTypeDesc = SourceTypeDesc;
				if (sourceIsVariant)
				{
					SqlSerializer_Variant.GetDataTypeDesc(sourcePointer, context.LeftValues, sourceOffset, ref srcTypeDesc);
				};
				// Only variable-length types and fixed binary, char and nchar are finalized; other
				// fixed-size types have nothing to finalize.
				if (!srcTypeDesc.IsFixed || srcTypeDesc.Type == SqlDataType.Binary || srcTypeDesc.Type == SqlDataType.Char || srcTypeDesc.Type == SqlDataType.NChar)
				{
					byte* pCurrentValue = sourcePointer;
					if (sourceIsVariant)
					{
						pCurrentValue += SqlSerializer_Variant.GetValueDataOffset(srcTypeDesc.Type);
					};
					// The data pointer and object slot are moved past the variant header in the
					// same way as when the comparer is bound in GetComparer.
					SqlValueSerializer.FinalizeValue(pCurrentValue, context.LeftValues, sourceOffset + (sourceIsVariant ? 1 : 0), SourceStreamedValues, context, storeData);
				};
			}
		}

		internal override unsafe void FinalizeTarget(bool storeData)
		{
			unsafe
			{
				// The real type of the value
				SqlDataTypeDescriptor trgTypeDesc = TargetTypeDesc;
				if (targetIsVariant)
				{
					// The target's real type is needed before finalizing, because the header
					// offset and the choice to finalize both depend on it.
					SqlSerializer_Variant.GetDataTypeDesc(targetPointer, context.RightValues, targetOffset, ref trgTypeDesc);
				};
				// This mirrors FinalizeSource for the target side, including the variant header
				// offset and the shifted object slot.
				if (!trgTypeDesc.IsFixed || trgTypeDesc.Type == SqlDataType.Binary || trgTypeDesc.Type == SqlDataType.Char || trgTypeDesc.Type == SqlDataType.NChar)
				{
					byte* pCurrentValue = targetPointer;
					if (targetIsVariant)
					{
						pCurrentValue += SqlSerializer_Variant.GetValueDataOffset(trgTypeDesc.Type);
					};
					SqlValueSerializer.FinalizeValue(pCurrentValue, context.RightValues, targetOffset + (targetIsVariant ? 1 : 0), TargetStreamedValues, context, storeData);
				};
			}
		}



		/// <summary>
		/// Maps a SqlDataType code to a dense index from 0 to DataTypeCount - 1; types that are not
		/// listed hold 255.
		/// </summary>
		private static byte[] DataTypeIndexes;
		/// <summary>
		/// Reverse map from dense index to type, with 50 slots; slots that are not listed hold -1.
		/// </summary>
		private static SqlDataType[] IndexToDataType;
		/// <summary>
		/// Number of listed types (31), which gives the matrix dimension for a variant side.
		/// </summary>
		private static int DataTypeCount;
		/// <summary>
		/// Sort family for each type code, used only when ordering key columns; types that are not
		/// listed hold 255.
		/// </summary>
		private static byte[] VariantSortChart;

		private static void InitDataTypeIndexes()
		{
			// Sized for type codes 0 through 256.
			DataTypeIndexes = new byte[257];
			IndexToDataType = new SqlDataType[50];
			int i;
			for (i = 0; i < DataTypeIndexes.Length; i++)
			{
				DataTypeIndexes[i] = 255;
			};
			for (i = 0; i < IndexToDataType.Length; i++)
			{
				IndexToDataType[i] = (SqlDataType)(-1);
			};
			
			// The order of these assignments defines each type's dense index, so inserting a type
			// shifts every later index and raises DataTypeCount.
			byte index = 0;
			IndexToDataType[index] = SqlDataType.Bit;
			DataTypeIndexes[(int)SqlDataType.Bit] = index++;
			IndexToDataType[index] = SqlDataType.TinyInt;
			DataTypeIndexes[(int)SqlDataType.TinyInt] = index++;
			IndexToDataType[index] = SqlDataType.SmallInt;
			DataTypeIndexes[(int)SqlDataType.SmallInt] = index++;
			IndexToDataType[index] = SqlDataType.Integer;
			DataTypeIndexes[(int)SqlDataType.Integer] = index++;
			IndexToDataType[index] = SqlDataType.BigInt;
			DataTypeIndexes[(int)SqlDataType.BigInt] = index++;
			IndexToDataType[index] = SqlDataType.TimeStamp;
			DataTypeIndexes[(int)SqlDataType.TimeStamp] = index++;
			IndexToDataType[index] = SqlDataType.SmallMoney;
			DataTypeIndexes[(int)SqlDataType.SmallMoney] = index++;
			IndexToDataType[index] = SqlDataType.Money;
			DataTypeIndexes[(int)SqlDataType.Money] = index++;
			IndexToDataType[index] = SqlDataType.Numeric;
			DataTypeIndexes[(int)SqlDataType.Numeric] = index++;
			IndexToDataType[index] = SqlDataType.Decimal;
			DataTypeIndexes[(int)SqlDataType.Decimal] = index++;
			IndexToDataType[index] = SqlDataType.Real;
			DataTypeIndexes[(int)SqlDataType.Real] = index++;
			IndexToDataType[index] = SqlDataType.Float;
			DataTypeIndexes[(int)SqlDataType.Float] = index++;
			IndexToDataType[index] = SqlDataType.Time;
			DataTypeIndexes[(int)SqlDataType.Time] = index++;
			IndexToDataType[index] = SqlDataType.Date;
			DataTypeIndexes[(int)SqlDataType.Date] = index++;
			IndexToDataType[index] = SqlDataType.SmallDateTime;
			DataTypeIndexes[(int)SqlDataType.SmallDateTime] = index++;
			IndexToDataType[index] = SqlDataType.DateTime;
			DataTypeIndexes[(int)SqlDataType.DateTime] = index++;
			IndexToDataType[index] = SqlDataType.DateTime2;
			DataTypeIndexes[(int)SqlDataType.DateTime2] = index++;
			IndexToDataType[index] = SqlDataType.DateTimeOffset;
			DataTypeIndexes[(int)SqlDataType.DateTimeOffset] = index++;
			IndexToDataType[index] = SqlDataType.UniqueIdentifier;
			DataTypeIndexes[(int)SqlDataType.UniqueIdentifier] = index++;
			IndexToDataType[index] = SqlDataType.Char;
			DataTypeIndexes[(int)SqlDataType.Char] = index++;
			IndexToDataType[index] = SqlDataType.NChar;
			DataTypeIndexes[(int)SqlDataType.NChar] = index++;
			IndexToDataType[index] = SqlDataType.VarChar;
			DataTypeIndexes[(int)SqlDataType.VarChar] = index++;
			IndexToDataType[index] = SqlDataType.NVarChar;
			DataTypeIndexes[(int)SqlDataType.NVarChar] = index++;
			IndexToDataType[index] = SqlDataType.SysName;
			DataTypeIndexes[(int)SqlDataType.SysName] = index++;
			IndexToDataType[index] = SqlDataType.Text;
			DataTypeIndexes[(int)SqlDataType.Text] = index++;
			IndexToDataType[index] = SqlDataType.NText;
			DataTypeIndexes[(int)SqlDataType.NText] = index++;
			IndexToDataType[index] = SqlDataType.Binary;
			DataTypeIndexes[(int)SqlDataType.Binary] = index++;
			IndexToDataType[index] = SqlDataType.VarBinary;
			DataTypeIndexes[(int)SqlDataType.VarBinary] = index++;
			IndexToDataType[index] = SqlDataType.Image;
			DataTypeIndexes[(int)SqlDataType.Image] = index++;
			IndexToDataType[index] = SqlDataType.XML;
			DataTypeIndexes[(int)SqlDataType.XML] = index++;
			IndexToDataType[index] = SqlDataType.Variant;
			DataTypeIndexes[(int)SqlDataType.Variant] = index++;

			// index has advanced past the last assignment, so it equals the number of listed
			// types.
			DataTypeCount = index;
		}

		private static void InitVariantSortChart()
		{
			// Every slot starts at 255, so any type without a family sorts after all ranked
			// families.
			VariantSortChart = new byte[257];
			for (int i = 0; i < VariantSortChart.Length; i++)
			{
				VariantSortChart[i] = 255;
			};

			// UniqueIdentifier
			VariantSortChart[(int)SqlDataType.UniqueIdentifier] = 0;
			// Binary types
			VariantSortChart[(int)SqlDataType.Binary] = 1;
			VariantSortChart[(int)SqlDataType.VarBinary] = 1;
			VariantSortChart[(int)SqlDataType.Image] = 1;
			// String types
			VariantSortChart[(int)SqlDataType.Char] = 2;
			VariantSortChart[(int)SqlDataType.NChar] = 2;
			VariantSortChart[(int)SqlDataType.VarChar] = 2;
			VariantSortChart[(int)SqlDataType.NVarChar] = 2;
			VariantSortChart[(int)SqlDataType.SysName] = 2;
			VariantSortChart[(int)SqlDataType.Text] = 2;
			VariantSortChart[(int)SqlDataType.NText] = 2;
			VariantSortChart[(int)SqlDataType.XML] = 2;
			// Exact numeric types
			VariantSortChart[(int)SqlDataType.Bit] = 3;
			VariantSortChart[(int)SqlDataType.TinyInt] = 3;
			VariantSortChart[(int)SqlDataType.SmallInt] = 3;
			VariantSortChart[(int)SqlDataType.Integer] = 3;
			VariantSortChart[(int)SqlDataType.BigInt] = 3;
			VariantSortChart[(int)SqlDataType.TimeStamp] = 3;
			VariantSortChart[(int)SqlDataType.SmallMoney] = 3;
			VariantSortChart[(int)SqlDataType.Money] = 3;
			VariantSortChart[(int)SqlDataType.Numeric] = 3;
			VariantSortChart[(int)SqlDataType.Decimal] = 3;
			// Approximate numeric types
			VariantSortChart[(int)SqlDataType.Real] = 4;
			VariantSortChart[(int)SqlDataType.Float] = 4;
			// Time
			VariantSortChart[(int)SqlDataType.Time] = 5;
			// Date and time types
			VariantSortChart[(int)SqlDataType.Date] = 6;
			VariantSortChart[(int)SqlDataType.SmallDateTime] = 6;
			VariantSortChart[(int)SqlDataType.DateTime] = 6;
			VariantSortChart[(int)SqlDataType.DateTime2] = 6;
			VariantSortChart[(int)SqlDataType.DateTimeOffset] = 6;
		}


		/// <summary>
		/// Runs before the class is first used, so the tables and DataTypeCount are ready before
		/// Configure reads them.
		/// </summary>
		static SqlComparer_Variant()
		{
			InitDataTypeIndexes();
			InitVariantSortChart();
		}


		/// <summary>
		/// Comparer that returns a fixed result. GetComparer caches it for type pairs that the
		/// selector cannot handle, and its CanBeIncompatible of false lets CheckCompatibility pass
		/// without calling it.
		/// </summary>
		private sealed class ValueComparerStub : SqlValueComparer
		{
			private ValueCompareResult result;

			public ValueComparerStub(ValueCompareResult result)
			{
				this.result = result;
			}

			public override bool CanBeIncompatible
			{
				get
				{
					return false;
				}
			}

			public override ValueCompareResult Compare()
			{
				return result;
			}
		}
	}
}
