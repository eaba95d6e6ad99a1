/*
 * Keeps media frames in three process-wide FIFO queues: audio stream frames, video stream frames
 * and decoded pictures. Each queue belongs to a singleton created on first use of Instance.
 * FrameInfo carries a media type, header bytes, frame bytes and a time value from producer to
 * consumer. Producers call PutFrame; consumers call PeekFrame, which waits until an item is
 * present, and then GetFrame to remove it. Enqueue, Peek, Dequeue and Clear each run under a lock
 * on that queue object.
 */
using System;
using System.Collections.Generic;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
	/// <summary>
	/// Plain holder passed through the queues; its properties store and return the given references
	/// with no checks.
	/// </summary>
	public class FrameInfo
	{
		// 현재 Frame 상태
		private MediaType _mediaType;

		// 비디오, 오디오 Header
		private byte[] _abytAVHeader;

		// 비디오, 오디오 Frame Data
		private byte[] _abytFrame;

		private Int64 _frameTime;

		public Int64 FrameTime
		{
			get { return _frameTime; }
			set { _frameTime = value; }
		}

		public MediaType AVMediaType
		{
			get { return _mediaType; }
			set { _mediaType = value; }
		}

		public byte[] AVHeader
		{
			get { return _abytAVHeader; }
			set { _abytAVHeader = value; }
		}

		public byte[] Frame
		{
			get { return _abytFrame; }
			set { _abytFrame = value; }
		}
	}

	public sealed class StreamAudioBuffer
	{
		// StreamAudioBuffer instance
		private static StreamAudioBuffer instance = null;
		private static readonly object padlock = new object();

		// Media Stream Queue
		private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

		// constructor
		private StreamAudioBuffer()
		{

		}

		/// <summary>
		/// The null test and creation both run under padlock, so threads calling this together on
		/// first use all receive one object.
		/// </summary>
		public static StreamAudioBuffer Instance
		{
			get
			{
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new StreamAudioBuffer();
					}
					return instance;
				}
			}
		}

		~StreamAudioBuffer()
		{
			_frameQueue.Clear();
		}

		/// <summary>
		/// Reads Count without taking the queue lock.
		/// </summary>
		public int GetCount()
		{
			return _frameQueue.Count;
		}

		public void Clear()
		{
			lock (_frameQueue) { _frameQueue.Clear(); }
		}

		/// <summary>
		/// Checks every 10 ms with no timeout, so the calling thread stays here until a frame is
		/// queued; the head is returned but not removed.
		/// </summary>
		public FrameInfo PeekFrame()
		{
			while (true)
			{
				if (_frameQueue.Count != 0)
				{
					break;
				}

				System.Threading.Thread.Sleep(10);
			}

			lock (_frameQueue) { return _frameQueue.Peek(); }
		}

		public void PutFrame(FrameInfo frame)
		{
			lock (_frameQueue) { _frameQueue.Enqueue(frame); }
		}

		/// <summary>
		/// Queue.Dequeue throws InvalidOperationException on an empty queue, so a caller should
		/// wait with PeekFrame or check GetCount first.
		/// </summary>
		public FrameInfo GetFrame()
		{
			lock (_frameQueue) { return _frameQueue.Dequeue(); }
		}
	}


	/// <summary>
	/// Works like the audio buffer but has its own queue and its own singleton, so video frames
	/// never mix with audio frames.
	/// </summary>
	public sealed class StreamVideoBuffer
	{
		// StreamVideoBuffer instance
		private static StreamVideoBuffer instance = null;
		private static readonly object padlock = new object();

		// Media Stream Queue
		private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

		// constructor
		private StreamVideoBuffer()
		{

		}

		public static StreamVideoBuffer Instance
		{
			get
			{
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new StreamVideoBuffer();
					}
					return instance;
				}
			}
		}

		~StreamVideoBuffer()
		{
			_frameQueue.Clear();
		}

		public int GetCount()
		{
			return _frameQueue.Count;
		}

		public void Clear()
		{
			lock (_frameQueue) { _frameQueue.Clear(); }
		}

		public FrameInfo PeekFrame()
		{
			while (true)
			{
				if (_frameQueue.Count != 0)
				{
					break;
				}

				System.Threading.Thread.Sleep(10);
			}

			lock (_frameQueue) { return _frameQueue.Peek(); }
		}

		public void PutFrame(FrameInfo frame)
		{
			lock (_frameQueue) { _frameQueue.Enqueue(frame); }
			
		}

		public FrameInfo GetFrame()
		{
			lock (_frameQueue) { return _frameQueue.Dequeue(); }
		}
	}

	/// <summary>
	/// Same queue and wait behaviour again, in a third singleton kept apart from both stream
	/// buffers.
	/// </summary>
	public sealed class DecodedPictureBuffer
	{
		// DecodedPictureBuffer instance
		private static DecodedPictureBuffer instance = null;
		private static readonly object padlock = new object();

		// Media Stream Queue
		private Queue<FrameInfo> _frameQueue = new Queue<FrameInfo>();

		// constructor
		private DecodedPictureBuffer()
		{

		}

		public static DecodedPictureBuffer Instance
		{
			get
			{
				lock (padlock)
				{
					if (instance == null)
					{
						instance = new DecodedPictureBuffer();
					}
					return instance;
				}
			}
		}

		~DecodedPictureBuffer()
		{
			_frameQueue.Clear();
		}

		public int GetCount()
		{
			return _frameQueue.Count;
		}

		public void Clear()
		{
			lock (_frameQueue) { _frameQueue.Clear(); }
		}

		public FrameInfo PeekFrame()
		{
			while (true)
			{
				if (_frameQueue.Count != 0)
				{
					break;
				}

				System.Threading.Thread.Sleep(10);
			}

			lock (_frameQueue) { return _frameQueue.Peek(); }
		}

		public void PutFrame(FrameInfo frame)
		{
			lock (_frameQueue) { _frameQueue.Enqueue(frame); }
			
		}

		public FrameInfo GetFrame()
		{
			lock (_frameQueue) { return _frameQueue.Dequeue(); }
		}
	}

}
