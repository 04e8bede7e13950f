/*
 * Keeps graphic states last in, first out; Pop returns null when empty, and TopElement pushes a
 * default state first when the stack is empty.
 */
using System.Collections;

namespace JalvoRia.PDF.Drawing
{
	internal class GraphicStateStack
	{
		ArrayList _listState;
		int _count;

		public GraphicStateStack()
		{
			_listState = new ArrayList();
		}

		public void Push(GraphicState state)
		{
			_listState.Add(state);
			_count++;
		}

		public GraphicState Pop()
		{
			if( _listState.Count == 0 ) return null;

			// _count always equals the list length, so _count-1 is the top.
			GraphicState state = (GraphicState)_listState[_count-1];
			_listState.RemoveAt(_count-1);
			_count--;

			return state;
		}

		public GraphicState TopElement
		{
			get
			{
				if( _count == 0 ) Push(new GraphicState());
				return (GraphicState)_listState[_count-1];
			}
		}

		public int Count
		{
			get
			{
				return _count;
			}
		}
	}
}
