/*
 * Provides small helpers for the wrapper: feed classes that render key/value items as bracketed
 * text, an allocator that records unmanaged HGlobal blocks so they can all be released together, a
 * registry that maps objects to integer tokens carried in an IntPtr, and an IAsyncResult whose
 * wait handle is signalled when the operation is marked complete. PopsAllocator owns every pointer
 * it returns or receives through Add. CallbackManager tokens stay usable until Pop removes them.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;

namespace PopsApi
{

public class FeedEntry
{
	public List<FeedItem> Items
	{
		get
		{
			return items;
		}
	}

	public void AddItem(FeedItem item)
	{
		items.Add(item);
	}

	private List<FeedItem> items = new List<FeedItem>();

	/**
	 * Prints the feed items enclosed in square brackets.
	 */
	public override string ToString()
	{
		// Items are appended with no separator. A textual item with Key "a" and Value "x",
		// followed by a numerical item with Key "b" and Value 2, prints as [{a:"x"}{b:2}]. An
		// empty entry prints [].
		StringBuilder result = new StringBuilder();

		result.Append("[");

		foreach (FeedItem curItem in Items)
		{
			result.Append(curItem.ToString());
		}

		result.Append("]");

		return result.ToString();
	}
}

public abstract class FeedItem
{
	public string Key;
}

public class FeedItemTextual : FeedItem
{
	public string Value;

	/*
	 * Prints the FeedItem as a braced key/value pair.
	 *
	 * @return String
	 */
	public override string ToString()
	{
		// Key and Value are inserted as they are, with no escaping, so a quote inside Value lands
		// unchanged inside the quoted text.
		return "{" + Key + ":\"" + Value + "\"}";
	}
}

public class FeedItemNumerical : FeedItem
{
	public double Value;

	/*
	 * Prints the FeedItem as a braced key/value pair.
	 *
	 * @return String
	 */
	public override string ToString()
	{
		// String concatenation formats the double with the current culture, so 1.5 can print as
		// 1,5 on some systems.
		return "{" + Key + ":" + Value + "}";
	}
}

public class PopsAllocator
{
	private List<IntPtr> memToBeFreed;

	public PopsAllocator()
	{
		memToBeFreed = new List<IntPtr>();
	}

	~PopsAllocator()
	{
		// Runs on the finalizer thread if the allocator is collected without an explicit Free.
		// Because Free clears the list, an earlier Free leaves nothing to release here.
		Free();
	}

	public IntPtr AllocHGlobal(IntPtr size)
	{
		return Add(Marshal.AllocHGlobal(size));
	}

	public IntPtr AllocHGlobal(int size)
	{
		return Add(Marshal.AllocHGlobal(size));
	}

	public IntPtr StringToHGlobalAnsi(string s)
	{
		return Add(Marshal.StringToHGlobalAnsi(s));
	}

	public void Free()
	{
		foreach (IntPtr ptr in memToBeFreed)
		{
			Marshal.FreeHGlobal(ptr);
		}
		// Clearing after freeing keeps a later Free, including the one from the finalizer, from
		// passing the same pointers to FreeHGlobal again.
		memToBeFreed.Clear();
	}

	/// <summary>
	/// Takes ownership of a pointer allocated elsewhere. It will later go to Marshal.FreeHGlobal,
	/// so only HGlobal memory belongs here.
	/// </summary>
	public IntPtr Add(IntPtr iptr)
	{
		memToBeFreed.Add(iptr);
		return iptr;
	}
}

class CallbackManager<T>
{
	int counter = 0;
	public System.IntPtr Push(T toPush)
	{
		lock (this.syncRoot)
		{
			// Tokens start at 1 and rise by one on each Push, so the first token is 1 and a zero
			// IntPtr is not issued by this code.
			this.counter++;
			System.IntPtr pointer = new System.IntPtr(this.counter);
			this.callbacks[pointer.ToInt32()] = toPush;

			return pointer;
		}
	}

	public T Pop(System.IntPtr ptr)
	{
		lock (this.syncRoot)
		{
			// An unknown token yields null from the Hashtable. For a reference type T, Pop then
			// returns null.
			object toReturn = this.callbacks[ptr.ToInt32()];
			this.callbacks.Remove(ptr.ToInt32());
			return (T)toReturn;
		}
	}

	public T Get(System.IntPtr ptr)
	{
		lock (this.syncRoot)
		{
			return (T)this.callbacks[ptr.ToInt32()];
		}
	}

	private Hashtable callbacks = new Hashtable();
	private object syncRoot = Guid.NewGuid();
}

class PopsApiAsyncResult : IAsyncResult
{
	private bool completed = false;
	private System.Threading.EventWaitHandle handle = null;
	private object result = null;

	public PopsApiAsyncResult()
	{
		// The event is manual-reset and starts unsignalled. Once SetCompleted sets it, every
		// waiter passes, whether it waits before or after that moment.
		handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
	}

	public void SetCompleted()
	{
		completed = true;
		if (handle != null)
		{
			handle.Set();
		}
	}

	public object Result
	{
		get
		{
			return result;
		}
		set
		{
			result = value;
		}
	}

	public bool IsCompleted
	{
		get
		{
			return completed;
		}
	}

	public System.Threading.WaitHandle AsyncWaitHandle
	{
		get
		{
			if (handle == null)
			{
				handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
			}

			return handle;
		}
	}

	public object AsyncState
	{
		get
		{
			return completed;
		}
	}

	public bool CompletedSynchronously
	{
		get
		{
			return false;
		}
	}
}
}
