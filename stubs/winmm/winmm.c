/* Stand-in for winmm's waveOut, not winmm: the waveOut calls WaveOutput makes, for machines with no sound device.
   Each buffer that plays is written as a WAV file (the device's format) to $STANDIN_AUDIO_DIR, else StandInData/Audio
   under the current directory, and marked WHDR_DONE. A paused device holds its buffers until waveOutRestart. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WORD; typedef uint32_t DWORD, UINT, MMRESULT;
#pragma pack(push, 1)
typedef struct { WORD wFormatTag, nChannels; DWORD nSamplesPerSec, nAvgBytesPerSec; WORD nBlockAlign, wBitsPerSample, cbSize; } WAVEFORMATEX;
#pragma pack(pop)
typedef struct wavehdr { char *lpData; DWORD dwBufferLength, dwBytesRecorded; uintptr_t dwUser; DWORD dwFlags, dwLoops; struct wavehdr *lpNext; uintptr_t reserved; } WAVEHDR;
typedef struct { WAVEFORMATEX format; int paused; WAVEHDR *queue; } Device;
enum { WHDR_DONE = 1, WHDR_PREPARED = 2, WHDR_INQUEUE = 0x10, WAVE_FORMAT_QUERY = 1, CALLBACK_TYPEMASK = 0x70000,
  MMSYSERR_ERROR = 1, MMSYSERR_INVALHANDLE = 5, MMSYSERR_NOTSUPPORTED = 8, MMSYSERR_INVALPARAM = 11,
  WAVERR_BADFORMAT = 32, WAVERR_STILLPLAYING = 33, WAVERR_UNPREPARED = 34 };
static unsigned played;

static MMRESULT play(Device *d, WAVEHDR *h) {
  char path[4096]; const char *dir = getenv("STANDIN_AUDIO_DIR"); if (!dir || !*dir) dir = "StandInData/Audio";
  snprintf(path, sizeof path, "%s", dir);
  for (char *s = path + 1; *s; s++) if (*s == '/') { *s = 0; mkdir(path, 0777); *s = '/'; }
  mkdir(path, 0777);
  snprintf(path + strlen(path), sizeof path - strlen(path), "/waveout-%d-%06u.wav", (int)getpid(), __atomic_add_fetch(&played, 1, __ATOMIC_SEQ_CST));
  FILE *f = fopen(path, "wb"); if (!f) return MMSYSERR_ERROR;
  DWORD n = h->dwBufferLength, riff = 36 + n + (n & 1), fmt = 16;
  fwrite("RIFF", 1, 4, f); fwrite(&riff, 4, 1, f); fwrite("WAVEfmt ", 1, 8, f); fwrite(&fmt, 4, 1, f); fwrite(&d->format, 1, 16, f);
  fwrite("data", 1, 4, f); fwrite(&n, 4, 1, f); fwrite(h->lpData, 1, n, f); if (n & 1) fputc(0, f);
  int failed = ferror(f); if (fclose(f) || failed) return MMSYSERR_ERROR;
  h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE; return 0;
}

MMRESULT waveOutOpen(Device **out, UINT id, const WAVEFORMATEX *f, uintptr_t callback, uintptr_t instance, DWORD flags) {
  if (!f) return MMSYSERR_INVALPARAM;
  if (f->wFormatTag != 1 || f->nChannels < 1 || f->nSamplesPerSec == 0 || (f->wBitsPerSample != 8 && f->wBitsPerSample != 16) || f->nBlockAlign != f->nChannels * f->wBitsPerSample / 8) return WAVERR_BADFORMAT;
  if (flags & WAVE_FORMAT_QUERY) return 0;
  if (flags & CALLBACK_TYPEMASK) return MMSYSERR_NOTSUPPORTED;
  if (!out) return MMSYSERR_INVALPARAM;
  Device *d = calloc(1, sizeof *d); if (!d) return MMSYSERR_ERROR;
  d->format = *f; d->format.cbSize = 0; *out = d; return 0;
}
MMRESULT waveOutPrepareHeader(Device *d, WAVEHDR *h, UINT size) {
  if (!d) return MMSYSERR_INVALHANDLE;
  if (!h || size < sizeof *h) return MMSYSERR_INVALPARAM;
  h->dwFlags |= WHDR_PREPARED; return 0;
}
MMRESULT waveOutUnprepareHeader(Device *d, WAVEHDR *h, UINT size) {
  if (!d) return MMSYSERR_INVALHANDLE;
  if (!h || size < sizeof *h) return MMSYSERR_INVALPARAM;
  if (h->dwFlags & WHDR_INQUEUE) return WAVERR_STILLPLAYING;
  h->dwFlags &= ~WHDR_PREPARED; return 0;
}
MMRESULT waveOutWrite(Device *d, WAVEHDR *h, UINT size) {
  if (!d) return MMSYSERR_INVALHANDLE;
  if (!h || size < sizeof *h) return MMSYSERR_INVALPARAM;
  if (!(h->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
  if (h->dwFlags & WHDR_INQUEUE) return WAVERR_STILLPLAYING;
  h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
  if (!d->paused) { MMRESULT r = play(d, h); if (r) h->dwFlags &= ~WHDR_INQUEUE; return r; }
  WAVEHDR **tail = &d->queue; while (*tail) tail = &(*tail)->lpNext;
  h->lpNext = NULL; *tail = h; return 0;
}
MMRESULT waveOutPause(Device *d) { if (!d) return MMSYSERR_INVALHANDLE; d->paused = 1; return 0; }
MMRESULT waveOutRestart(Device *d) {
  if (!d) return MMSYSERR_INVALHANDLE;
  d->paused = 0;
  while (d->queue) { WAVEHDR *h = d->queue; MMRESULT r = play(d, h); if (r) return r; d->queue = h->lpNext; }
  return 0;
}
/* Buffers still held by a paused device were never played: they come back done, with no file. */
MMRESULT waveOutReset(Device *d) {
  if (!d) return MMSYSERR_INVALHANDLE;
  for (WAVEHDR *h = d->queue; h; h = h->lpNext) h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
  d->queue = NULL; return 0;
}
MMRESULT waveOutClose(Device *d) {
  if (!d) return MMSYSERR_INVALHANDLE;
  if (d->queue) return WAVERR_STILLPLAYING;
  free(d); return 0;
}
