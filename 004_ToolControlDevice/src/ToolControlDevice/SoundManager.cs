/*
 * Plays sounds on one background thread fed by a queue that the event handlers fill under
 * mLockObject. OnSoundRequest places each request by its options and pulses the thread. PlayLoop
 * waits for work, takes the head of the queue, marks it in mPlaying and plays it outside the lock.
 * Nags are kept in mNags and re-queued by PlayLoop whenever the queue stays empty for
 * NAG_INTERVAL_MILLISECONDS. StopPlaying halts the player and cancels speech, and Dispose ends the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading;
using Common;
using GuiShared;
using GuiShared.Events;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    //  Answers SoundRequestEvent one request after another: plays the sound's file (Sounds/<sound name>.wav beside the program; a missing
    //  file is skipped with a log line) and speaks its CustomText. A priority request goes first; a nag plays now and again every few
    //  seconds until SoundStopNagRequestEvent names its sound; an interrupting nag cuts off what plays and what waits
    public class SoundManager : IDisposable
    {
        /// <summary>
        /// The nag period: when no pulse arrives for 5000 ms and nothing is queued, every nag is
        /// queued again.
        /// </summary>
        private const int NAG_INTERVAL_MILLISECONDS = 5000;
        public static readonly string SoundFolder = Path.Combine(AppContext.BaseDirectory, "Sounds");

        private readonly IDeviceInfo mInfo;
        private readonly object mLockObject = new object();
        /// <summary>
        /// A LinkedList, so priority requests can go to the front and stopped nags can be removed
        /// from the middle.
        /// </summary>
        private readonly LinkedList<SoundInfo> mQueue = new LinkedList<SoundInfo>();
        /// <summary>
        /// One entry per sound, so a second nag request for the same sound replaces the first
        /// instead of adding another.
        /// </summary>
        private readonly Dictionary<SoundFiles, SoundInfo> mNags = new Dictionary<SoundFiles, SoundInfo>();
        private readonly System.Media.SoundPlayer mPlayer = new System.Media.SoundPlayer();
        private SpeechSynthesizer mSpeech;
        private SoundInfo mPlaying;
        private bool mDisposed;

        public SoundManager(IDeviceInfo info)
        {
            mInfo = info;
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Subscribe(OnSoundRequest, true);
            mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>().Subscribe(OnStopNagRequest, true);
            // The single play thread; as a background thread it does not keep the process alive.
            new Thread(PlayLoop) { IsBackground = true, Name = "SoundManager" }.Start();
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Unsubscribe(OnSoundRequest);
            mInfo.EventManager.GetEvent<SoundStopNagRequestEvent>().Unsubscribe(OnStopNagRequest);
            lock (mLockObject)
            {
                mDisposed = true;
                mQueue.Clear();
                mNags.Clear();
                StopPlaying();
                // Wakes PlayLoop so it sees mDisposed and returns.
                Monitor.Pulse(mLockObject);
            }
        }

        private void OnSoundRequest(SoundInfo sound)
        {
            lock (mLockObject)
            {
                switch (sound.Options)
                {
                    case SoundInfo.PlayOptions.SoundPlayingPriority:
                        // A priority request jumps ahead of waiting sounds but does not stop the
                        // one playing.
                        mQueue.AddFirst(sound);
                        break;
                    case SoundInfo.PlayOptions.InterruptAndNag:
                        // Clears the queue and stops the current sound, but other nags stay in
                        // mNags and come back on the next interval.
                        mQueue.Clear();
                        StopPlaying();
                        mNags[sound.Sound] = sound;
                        mQueue.AddFirst(sound);
                        break;
                    case SoundInfo.PlayOptions.ForceNag:
                        mNags[sound.Sound] = sound;
                        // ForceNag does not interrupt: it is queued after the waiting sounds and
                        // nags from then on.
                        mQueue.AddLast(sound);
                        break;
                    default:
                        mQueue.AddLast(sound);
                        break;
                }
                Monitor.Pulse(mLockObject);
            }
        }

        private void OnStopNagRequest(SoundFiles sound)
        {
            lock (mLockObject)
            {
                // Only a sound registered as a nag is stopped. Then every queued request of that
                // sound is removed, including ones that are not nags, and the sound is cut off if
                // it is playing.
                if (mNags.Remove(sound))
                {
                    Log.Write(Log.Type.DETAIL, $"Sound {sound} stops nagging");
                    foreach (var queued in mQueue.Where(s => s.Sound == sound).ToList())
                    {
                        mQueue.Remove(queued);
                    }
                    if (mPlaying?.Sound == sound)
                    {
                        StopPlaying();
                    }
                    Monitor.Pulse(mLockObject);
                }
            }
        }

        private void PlayLoop()
        {
            while (true)
            {
                SoundInfo next;
                lock (mLockObject)
                {
                    while (!mDisposed && mQueue.Count == 0)
                    {
                        if (mNags.Count == 0)
                        {
                            // With no nags there is no timeout; only a pulse from a request, a
                            // stop or Dispose wakes the loop.
                            Monitor.Wait(mLockObject);
                        }
                        else if (!Monitor.Wait(mLockObject, NAG_INTERVAL_MILLISECONDS) && mQueue.Count == 0)
                        {
                            foreach (var nag in mNags.Values)
                            {
                                mQueue.AddLast(nag);
                            }
                        }
                    }
                    // Checked after the wait, so Dispose ends the thread even if sounds were
                    // queued.
                    if (mDisposed)
                    {
                        return;
                    }
                    next = mQueue.First.Value;
                    mQueue.RemoveFirst();
                    mPlaying = next;
                }

                // Played outside the lock, so requests, stop requests and Dispose can take it
                // while the sound plays and can reach mPlaying through StopPlaying.
                Play(next);
                lock (mLockObject)
                {
                    mPlaying = null;
                }
            }
        }

        private void Play(SoundInfo sound)
        {
            try
            {
                if (sound.Sound != SoundFiles.None)
                {
                    // The file name is the enum member's name, so a member named X maps to
                    // Sounds/X.wav.
                    string file = Path.Combine(SoundFolder, sound.Sound + ".wav");
                    if (File.Exists(file))
                    {
                        mPlayer.SoundLocation = file;
                        mPlayer.PlaySync();
                    }
                    else
                    {
                        Log.Write(Log.Type.Warning, $"Sound file {file} not found, the sound is skipped");
                    }
                }
                if (!string.IsNullOrWhiteSpace(sound.CustomText))
                {
                    // Created on first use on the play thread and reused afterwards.
                    if (mSpeech == null)
                    {
                        mSpeech = new SpeechSynthesizer();
                        mSpeech.SetOutputToDefaultAudioDevice();
                    }
                    mSpeech.Speak(sound.CustomText);
                }
            }
            catch (Exception ex)
            {
                // Any playback or speech error is logged and skipped, so the play thread keeps
                // running.
                Log.Write(Log.Type.Warning, $"Sound {sound.Sound} not played: {ex.Message}");
            }
        }

        private void StopPlaying()
        {
            // Does nothing when no sound is playing; every caller already holds mLockObject.
            if (mPlaying != null)
            {
                mPlayer.Stop();
                mSpeech?.SpeakAsyncCancelAll();
            }
        }
    }
}
