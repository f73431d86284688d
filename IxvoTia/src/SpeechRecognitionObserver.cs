using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acheron;

namespace IxvoTia;

/// <summary>
/// Dictation: records the microphone (PulseAudio), reports the audio level for the waveform and
/// turns speech into text with the speech engine, one phrase at a time: a phrase ends at a pause
/// and its text joins the finalized transcript. The callbacks run on the main queue.
/// </summary>
public sealed class SpeechRecognitionObserver
{
    /// <summary>
    /// 20 ms of 16-bit mono audio at the engine's rate.
    /// </summary>
    const int chunkBytes = SpeechEngine.sampleRate / 50 * 2;
    /// <summary>
    /// A phrase ends after this much quiet following speech.
    /// </summary>
    const double pauseSeconds = 0.8;
    /// <summary>
    /// A phrase is cut here even without a pause, so text keeps coming while someone talks on.
    /// </summary>
    const double longestPhraseSeconds = 12;
    /// <summary>
    /// Levels below this (0–1, from -50 dB up) count as quiet.
    /// </summary>
    const double quietLevel = 0.2;
    /// <summary>
    /// How many recent levels the waveform shows.
    /// </summary>
    const int levelCount = 30;

    public Action<DictationTranscript>? onTranscriptUpdate;
    public Action<List<double>>? onAudioLevelUpdate;
    public Action<bool>? onPreparingChange;
    public Action<bool>? onStateChange;
    public Action<string>? onError;
    public Action? onInterrupted;

    public bool isDictating { get; private set; }

    DictationTranscript transcript = DictationTranscript.empty;
    Pulse? stream;
    Thread? reader;
    /// <summary>
    /// Bumped on every start and stop, so a reader or a phrase of an earlier session drops its
    /// results.
    /// </summary>
    int session;
    /// <summary>
    /// Bumped whenever the transcript is handed over or dropped, so text recognised for the earlier
    /// transcript does not reappear in the next one.
    /// </summary>
    int epoch;
    readonly object phraseLock = new();
    readonly List<byte> phrase = [];
    /// <summary>
    /// Phrases are recognised one after another off the reader thread, so recording never waits
    /// for the engine and the text keeps the order it was spoken in. Both are guarded by
    /// phraseLock.
    /// </summary>
    Task recognition = Task.CompletedTask;
    readonly List<(int epoch, string? text)> recognized = [];

    /// <summary>
    /// Starts dictation when it is off and stops it when it is on. completion gets null on
    /// success, or the error.
    /// </summary>
    public void toggleDictation(Action<Exception?> completion)
    {
        if (isDictating) stop(completion);
        else start(completion);
    }

    void start(Action<Exception?> completion)
    {
        var language = Daltalia.microphoneLanguage;
        if (Microphone.blocked || !SpeechEngine.isInstalled)
        {
            completion(SpeechError.unavailable);
            return;
        }
        if (!SpeechEngine.supports(language))
        {
            completion(SpeechError.modelUnavailable);
            return;
        }
        onPreparingChange?.Invoke(true);
        var current = ++session;
        epoch++;
        transcript = DictationTranscript.empty;
        lock (phraseLock) phrase.Clear();
        new Thread(() =>
        {
            var pulse = Pulse.record("Dictation", SpeechEngine.sampleRate, 1, chunkBytes);
            DispatchQueue.main.async(() =>
            {
                onPreparingChange?.Invoke(false);
                if (current != session)
                {
                    pulse?.Dispose();
                    completion(null);
                    return;
                }
                if (pulse is null)
                {
                    completion(SpeechError.unavailable);
                    return;
                }
                stream = pulse;
                isDictating = true;
                onTranscriptUpdate?.Invoke(transcript);
                onStateChange?.Invoke(true);
                reader = new Thread(() => capture(pulse, current)) { IsBackground = true, Name = "Dictation" };
                reader.Start();
                completion(null);
            });
        }) { IsBackground = true, Name = "Dictation open" }.Start();
    }

    void stop(Action<Exception?> completion)
    {
        var current = epoch;
        session++;
        finishRecording();
        // The last phrase is recognised after the microphone is closed; its text still belongs to
        // this session unless something newer started.
        var rest = takePhrase();
        if (rest.Length > 0) recognize(rest, current);
        completion(null);
    }

    /// <summary>
    /// Closes the microphone and reports the state change; the transcript is kept.
    /// </summary>
    void finishRecording()
    {
        if (!isDictating) return;
        isDictating = false;
        // The reader leaves its loop after the chunk it is reading (20 ms), since the session
        // changed; the stream is closed only once no read is running on it.
        if (reader is { } thread && thread != Thread.CurrentThread) thread.Join(200);
        stream?.Dispose();
        stream = null;
        reader = null;
        onStateChange?.Invoke(false);
    }

    /// <summary>
    /// Hands the transcript to a send and starts afresh; dictation goes on until it is toggled
    /// off. Speech not yet recognised is recognised now, so its words go with the send.
    /// </summary>
    public string consumeTranscriptForSend()
    {
        var rest = takePhrase();
        if (rest.Length > 0) recognize(rest, epoch);
        Task waiting;
        lock (phraseLock) waiting = recognition;
        // Bounded, so a stuck engine cannot hold the send for long.
        waiting.Wait(TimeSpan.FromSeconds(5));
        drainRecognized();
        var result = transcript.combined.Trim();
        // Text of phrases still being recognised would come after the send; it is dropped rather
        // than shown again in the emptied composer.
        epoch++;
        transcript = DictationTranscript.empty;
        return result;
    }

    public void teardown()
    {
        session++;
        epoch++;
        finishRecording();
        lock (phraseLock) phrase.Clear();
        transcript = DictationTranscript.empty;
        onTranscriptUpdate = null;
        onAudioLevelUpdate = null;
        onPreparingChange = null;
        onStateChange = null;
        onError = null;
        onInterrupted = null;
    }

    byte[] takePhrase()
    {
        lock (phraseLock)
        {
            var bytes = phrase.ToArray();
            phrase.Clear();
            return bytes;
        }
    }

    void recognize(byte[] bytes, int phraseEpoch)
    {
        lock (phraseLock)
        {
            recognition = recognition.ContinueWith(_ =>
            {
                var text = SpeechEngine.transcribe(bytes, bytes.Length);
                lock (phraseLock) recognized.Add((phraseEpoch, text));
                DispatchQueue.main.async(drainRecognized);
            }, TaskScheduler.Default);
        }
    }

    void drainRecognized()
    {
        List<(int epoch, string? text)> done;
        lock (phraseLock)
        {
            done = recognized.ToList();
            recognized.Clear();
        }
        foreach (var (phraseEpoch, text) in done) appendPhrase(text, phraseEpoch);
    }

    static string join(string finalized, string text) => finalized.Length == 0 ? text : finalized.TrimEnd() + " " + text;

    void appendPhrase(string? text, int current)
    {
        if (current != epoch) return;
        if (text is null)
        {
            onError?.Invoke(SpeechError.unavailable.errorDescription);
            return;
        }
        if (text.Length == 0) return;
        transcript = new DictationTranscript(join(transcript.finalized, text), "");
        onTranscriptUpdate?.Invoke(transcript);
    }

    /// <summary>
    /// The reader thread: measures each chunk, collects the phrase, and hands a phrase to the
    /// engine at a pause or when it grows too long.
    /// </summary>
    void capture(Pulse pulse, int current)
    {
        var buffer = new byte[chunkBytes];
        var levels = new List<double>(Enumerable.Repeat(0.0, levelCount));
        var heardSpeech = false;
        var quietChunks = 0;
        var pauseChunks = (int)(pauseSeconds * 50);
        var longestBytes = (int)(longestPhraseSeconds * SpeechEngine.sampleRate * 2);
        while (current == session)
        {
            if (!pulse.read(buffer))
            {
                // The stream failed under a running dictation (the device went away): hand what
                // was said to the composer.
                DispatchQueue.main.async(() =>
                {
                    if (current != session || !isDictating) return;
                    finishRecording();
                    onInterrupted?.Invoke();
                });
                return;
            }
            var level = measure(buffer);
            levels.RemoveAt(0);
            levels.Add(level);
            var snapshot = levels.ToList();
            DispatchQueue.main.async(() => { if (current == session) onAudioLevelUpdate?.Invoke(snapshot); });

            int length;
            lock (phraseLock)
            {
                phrase.AddRange(buffer);
                length = phrase.Count;
            }
            if (level >= quietLevel)
            {
                heardSpeech = true;
                quietChunks = 0;
            }
            else quietChunks++;

            if (!heardSpeech)
            {
                // Leading quiet is not kept beyond half a second, so phrases start near speech.
                lock (phraseLock) if (phrase.Count > SpeechEngine.sampleRate) phrase.RemoveRange(0, phrase.Count - SpeechEngine.sampleRate);
                continue;
            }
            if (quietChunks >= pauseChunks || length >= longestBytes)
            {
                heardSpeech = false;
                quietChunks = 0;
                recognize(takePhrase(), epoch);
            }
        }
    }

    /// <summary>
    /// The chunk's RMS level mapped from -50..0 dB onto 0..1.
    /// </summary>
    static double measure(byte[] buffer)
    {
        double sum = 0;
        var samples = buffer.Length / 2;
        for (var i = 0; i < samples; i++)
        {
            double sample = (short)(buffer[2 * i] | (buffer[2 * i + 1] << 8)) / 32768.0;
            sum += sample * sample;
        }
        var rms = Math.Sqrt(sum / Math.Max(1, samples));
        var decibels = rms > 0 ? 20 * Math.Log10(rms) : -160;
        return Math.Clamp((decibels + 50) / 50, 0, 1);
    }
}
