using System;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// Transformation matrix that raises an event for each transform.
	/// </summary>
	public class Matrix : ICloneable, IDisposable
	{
		/// <summary>
		/// _innerMatrix takes every transform, including PageUnitScale; _transformMatrix takes only
		/// the public ones. All getters report _transformMatrix, so the page-unit scale stays
		/// hidden.
		/// </summary>
		System.Drawing.Drawing2D.Matrix	_innerMatrix;
		System.Drawing.Drawing2D.Matrix	_transformMatrix;

		private bool disposed;

		/// <summary>
		/// Raised when a transform is applied to this matrix.
		/// </summary>
		public event TransformEventHandler Transformed;

		/// <summary>
		/// Constructor.
		/// </summary>
		public Matrix()
		{
			_transformMatrix = new System.Drawing.Drawing2D.Matrix();
			_innerMatrix  = new System.Drawing.Drawing2D.Matrix();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Matrix(float m11, float m12, float m21, float m22, float dx, float dy) : this()
		{
			System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix(m11, m12, m21, m22, dx, dy);
			// Prepending onto identity just sets the elements; no handler can be attached yet, so
			// no event is raised.
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Matrix(System.Drawing.Drawing2D.Matrix matrix) : this()
		{
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// Elements of matrix
		/// </summary>
		public float[] Elements
		{
			get
			{
				// Callers get their own array; changing it does not alter this matrix.
				return (float[])_transformMatrix.Elements.Clone();
			}
		}


		/// <summary>
		/// Indicates if matrix identity.
		/// </summary>
		public bool IsIdentity
		{
			get
			{
				return _transformMatrix.IsIdentity;
			}
		}

		/// <summary>
		/// Indicates if matrix are invertible.
		/// </summary>
		public bool IsInvertible
		{
			get
			{
				return _transformMatrix.IsInvertible;
			}
		}

		/// <summary>
		/// X offset of matrix
		/// </summary>
		public float OffsetX
		{
			get
			{
				return _transformMatrix.OffsetX;
			}
		}

		/// <summary>
		/// Y offset of matrix
		/// </summary>
		public float OffsetY
		{
			get
			{
				return _transformMatrix.OffsetY;
			}
		}

		public System.Drawing.Drawing2D.Matrix TransformMatrix
		{
			get
			{
				// Returns a clone that the caller owns and disposes.
				return _transformMatrix.Clone();
			}
		}

		public object Clone()
		{
			// MemberwiseClone also copies the Transformed delegate, so the clone notifies the same
			// handlers. The two GDI+ matrices are cloned so neither object shares them.
			Matrix matrix = (Matrix)this.MemberwiseClone();
			matrix._innerMatrix = _innerMatrix.Clone();
			matrix._transformMatrix = _transformMatrix.Clone();
			return matrix;
		}

		/// <summary>
		/// multiplication.
		/// </summary>
		public void Multiply(Matrix matrix)
		{
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// multiplication
		/// </summary>
		public void Multiply(System.Drawing.Drawing2D.Matrix matrix)
		{
			Multiply(matrix, MatrixOrder.Prepend);
		}

		/// <summary>
		/// multiplication
		/// </summary>
		public void Multiply(Matrix matrix, MatrixOrder order)
		{
			// The clone fixes the event argument to the other matrix's current value, unaffected
			// by its later changes.
			Multiply(matrix._transformMatrix.Clone(), order);
		}


		/// <summary>
		/// 行列演算を行う
		/// </summary>
		/// <param name="matrix"></param>
		/// <param name="order"></param>
		public void Multiply(System.Drawing.Drawing2D.Matrix matrix, MatrixOrder order)
		{
			_innerMatrix.Multiply(matrix, order);
			_transformMatrix.Multiply(matrix, order);

			// Handlers run after both matrices are updated; the arguments hold the caller's matrix
			// object itself.
			if(Transformed == null) return;
			TranformedEventArgs e = new TranformedEventArgs("MultiplyTransform", new object[]{matrix}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// Reset this matrix.
		/// </summary>
		public void Reset()
		{
			// Built before the reset, so the argument holds the inner matrix as it was, page-unit
			// scale included.
			TranformedEventArgs e = new TranformedEventArgs("ResetTransform", new object[]{_innerMatrix.Clone()}, MatrixOrder.Prepend);

			_innerMatrix.Reset();
			_transformMatrix.Reset();

			if(Transformed == null) return;
			Transformed(this, e);
		}

		/// <summary>
		///  回転変形を行う。
		/// </summary>
		/// <param name="angle"></param>
		public void Rotate(float angle)
		{
			// Prepend is the default order for every overload.
			Rotate(angle, MatrixOrder.Prepend);
		}

		/// <summary>
		/// 回転変形を行う。
		/// </summary>
		/// <param name="angle"></param>
		/// <param name="order"></param>
		public void Rotate(float angle, MatrixOrder order)
		{
			_innerMatrix.Rotate(angle, order);
			_transformMatrix.Rotate(angle, order);

			if(Transformed == null) return;
			TranformedEventArgs e = new TranformedEventArgs("RotateTransform", new object[]{angle}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// X, Y 方向のスケール変形を行う。
		/// </summary>
		/// <param name="scaleX"></param>
		/// <param name="scaleY"></param>
		public void Scale(float scaleX, float scaleY)
		{
			Scale(scaleX, scaleY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// X, Y 方向のスケール変形を行う。
		/// </summary>
		/// <param name="scaleX"></param>
		/// <param name="scaleY"></param>
		/// <param name="order"></param>
		public void Scale(float scaleX, float scaleY, MatrixOrder order)
		{
			_innerMatrix.Scale(scaleX, scaleY, order);
			_transformMatrix.Scale(scaleX, scaleY, order);

			if(Transformed == null) return;
			TranformedEventArgs e = new TranformedEventArgs("ScaleTransform", new object[]{scaleX, scaleY}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// offset to each directions.
		/// </summary>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		public void Translate(float offsetX, float offsetY)
		{
			Translate(offsetX, offsetY, MatrixOrder.Prepend);
		}

		/// <summary>
		/// offset to each directions.
		/// </summary>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		/// <param name="order"></param>
		public void Translate(float offsetX, float offsetY, MatrixOrder order)
		{
			_innerMatrix.Translate(offsetX, offsetY, order);
			_transformMatrix.Translate(offsetX, offsetY, order);

			if(Transformed == null) return;
			TranformedEventArgs e = new TranformedEventArgs("TranslateTransform", new object[]{offsetX, offsetY}, order);
			Transformed(this, e);
		}

		/// <summary>
		/// page単位変換
		/// </summary>
		/// <param name="scaleX"></param>
		/// <param name="scaleY"></param>
		internal void PageUnitScale(float scaleX, float scaleY)
		{
			// Changes only the inner matrix, so Elements, IsIdentity and the offsets do not see
			// it.
			_innerMatrix.Scale(scaleX, scaleY, MatrixOrder.Prepend);

			if(Transformed == null) return;
			TranformedEventArgs e = new TranformedEventArgs("PageUnitScale", new object[]{scaleX, scaleY}, MatrixOrder.Prepend);
			Transformed(this, e);
		}

		/// <summary>
		/// The event fires when tranform happened to this matrix.
		/// </summary>
		public delegate void TransformEventHandler(object sender, TranformedEventArgs e);

		/// <summary>
		/// Data of the event that fires when tranform happened to this matrix.
		/// </summary>
		public class TranformedEventArgs : EventArgs
		{
			private string _transType;
			private object[] _parameters;
			private MatrixOrder _order;

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="tranform"></param>
			/// <param name="parameters"></param>
			/// <param name="order"></param>
			public TranformedEventArgs(string tranform, object[] parameters, MatrixOrder order)
			{
				_transType = tranform;
				_parameters = parameters;
				_order = order;
			}

			/// <summary>
			/// Type of transform.
			/// </summary>
			public string TransformType
			{
				get
				{
					return _transType;
				}
			}

			public object[] Parameters
			{
				get
				{
					return _parameters;
				}
			}

			public MatrixOrder Order
			{
				get
				{
					return _order;
				}
			}
		}


		#region dispose

		/// <summary>
		/// Releases resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Dispose</summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			//メソッドがすでに呼び出されているかどうかを判定
			if(!this.disposed)
			{
				// The finalizer path skips the matrices, which may already be finalized; disposed
				// is set on either path.
				if(disposing)
				{
					// マネージドリソースの開放処理
					_innerMatrix.Dispose();	
					_transformMatrix.Dispose();
				}
			}

			//メソッドが呼ばれたことを記録
			disposed = true;
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		~Matrix()
		{
			Dispose(false);
		}

		#endregion
	}

}
