/*
 * Stand-in for the vendor's Convert.dll (no source or build of it is available).
 * The player extracts a recording's capture as temp.pcap in its folder and calls
 * myfunctionforDLL(), which takes no arguments; this reads that capture, takes the
 * RTP payload of its UDP packets (G.711 mu-law, payload type 0, or A-law, payload
 * type 8) in capture order and writes it as 16-bit 8 kHz mono PCM to temp.wav in
 * the same folder, where the player reads it next.
 *
 * The folder name is the player's own c:\belreren\vr\Player. The capture is read
 * as name + "/temp.pcap", where the zip library puts an entry extracted into that
 * folder; the WAV is written as name + "\temp.wav", the name the player opens.
 * Both paths mean the same folder on Windows.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PLAYER_DIR "c:\\belreren\\vr\\Player"
#define PCAP_PATH PLAYER_DIR "/temp.pcap"
#define WAV_PATH PLAYER_DIR "\\temp.wav"

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT __attribute__((visibility("default")))
#endif

static short ulaw_to_pcm(unsigned char u)
{
    int t;
    u = ~u;
    t = ((u & 0x0F) << 3) + 0x84;
    t <<= (u & 0x70) >> 4;
    return (short)((u & 0x80) ? (0x84 - t) : (t - 0x84));
}

static short alaw_to_pcm(unsigned char a)
{
    int t, seg;
    a ^= 0x55;
    t = (a & 0x0F) << 4;
    seg = (a & 0x70) >> 4;
    if (seg == 0)
        t += 8;
    else if (seg == 1)
        t += 0x108;
    else
        t = (t + 0x108) << (seg - 1);
    return (short)((a & 0x80) ? t : -t);
}

static unsigned int rd32(const unsigned char *p, int swap)
{
    return swap ? (unsigned int)p[3] | p[2] << 8 | p[1] << 16 | (unsigned int)p[0] << 24
                : (unsigned int)p[0] | p[1] << 8 | p[2] << 16 | (unsigned int)p[3] << 24;
}

static void wr32(unsigned char *p, unsigned int v)
{
    p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; p[2] = (v >> 16) & 0xFF; p[3] = v >> 24;
}

/* Offset of the IP header in a frame of the given link type, or -1. */
static int ip_offset(unsigned int linktype, const unsigned char *f, unsigned int len)
{
    unsigned int off, type;
    switch (linktype)
    {
    case 0:   /* BSD loopback: 4-byte address family */
        return 4;
    case 12:  /* raw IP */
    case 101:
        return 0;
    case 113: /* Linux cooked capture */
        off = 16;
        break;
    case 1:   /* Ethernet */
        off = 14;
        break;
    default:
        return -1;
    }
    if (len < off)
        return -1;
    type = f[off - 2] << 8 | f[off - 1];
    while (linktype == 1 && (type == 0x8100 || type == 0x88A8) && len >= off + 4)
    {
        type = f[off + 2] << 8 | f[off + 3];
        off += 4;
    }
    return (type == 0x0800 || type == 0x86DD) ? (int)off : -1;
}

/* Appends the G.711 samples of one frame's RTP packet, if it holds one. */
static size_t rtp_samples(unsigned int linktype, const unsigned char *f, unsigned int len,
                          short *out)
{
    int ip = ip_offset(linktype, f, len);
    unsigned int udp, rtp, end, pt, i;
    if (ip < 0 || len < (unsigned int)ip + 20)
        return 0;
    if ((f[ip] >> 4) == 4)
    {
        if (f[ip + 9] != 17 || ((f[ip + 6] & 0x1F) | f[ip + 7]) != 0)
            return 0; /* not UDP, or a later fragment */
        udp = ip + (f[ip] & 0x0F) * 4;
        end = ip + (f[ip + 2] << 8 | f[ip + 3]);
    }
    else if ((f[ip] >> 4) == 6 && len >= (unsigned int)ip + 40 && f[ip + 6] == 17)
    {
        udp = ip + 40;
        end = udp + (f[ip + 4] << 8 | f[ip + 5]);
    }
    else
        return 0;
    if (end > len)
        end = len;
    if (end < udp + 8 + 12)
        return 0;
    rtp = udp + 8;
    if ((f[rtp] >> 6) != 2)
        return 0;
    pt = f[rtp + 1] & 0x7F;
    if (pt != 0 && pt != 8)
        return 0;
    i = rtp + 12 + (f[rtp] & 0x0F) * 4;
    if ((f[rtp] & 0x10) && end >= i + 4)
        i += 4 + (f[i + 2] << 8 | f[i + 3]) * 4;
    if ((f[rtp] & 0x20) && end > i && f[end - 1] <= end - i)
        end -= f[end - 1];
    if (i > end)
        return 0;
    for (len = 0; i < end; i++)
        out[len++] = pt == 0 ? ulaw_to_pcm(f[i]) : alaw_to_pcm(f[i]);
    return len;
}

EXPORT int myfunctionforDLL(void)
{
    FILE *in, *out;
    unsigned char hdr[44], rec[16], *frame = NULL;
    short *pcm = NULL;
    size_t count = 0, cap = 0;
    unsigned int linktype, caplen;
    int swap, ok = 0;

    in = fopen(PCAP_PATH, "rb");
    if (in == NULL)
        return 0;
    if (fread(hdr, 1, 24, in) != 24)
        goto done;
    if (rd32(hdr, 0) == 0xA1B2C3D4 || rd32(hdr, 0) == 0xA1B23C4D)
        swap = 0;
    else if (rd32(hdr, 1) == 0xA1B2C3D4 || rd32(hdr, 1) == 0xA1B23C4D)
        swap = 1;
    else
        goto done;
    linktype = rd32(hdr + 20, swap) & 0xFFFF;
    while (fread(rec, 1, 16, in) == 16)
    {
        caplen = rd32(rec + 8, swap);
        if (caplen > 0x40000)
            goto done;
        frame = realloc(frame, caplen ? caplen : 1);
        if (frame == NULL || fread(frame, 1, caplen, in) != caplen)
            goto done;
        if (count + caplen > cap)
        {
            cap = (count + caplen) * 2;
            pcm = realloc(pcm, cap * sizeof(short));
            if (pcm == NULL)
                goto done;
        }
        count += rtp_samples(linktype, frame, caplen, pcm + count);
    }

    out = fopen(WAV_PATH, "wb");
    if (out == NULL)
        goto done;
    memcpy(hdr, "RIFF\0\0\0\0WAVEfmt \20\0\0\0\1\0\1\0\100\37\0\0\200\76\0\0\2\0\20\0data", 40);
    wr32(hdr + 4, (unsigned int)(36 + count * 2));
    wr32(hdr + 40, (unsigned int)(count * 2));
    ok = fwrite(hdr, 1, 44, out) == 44;
    for (caplen = 0; ok && caplen < count; caplen++)
    {
        rec[0] = pcm[caplen] & 0xFF;
        rec[1] = (pcm[caplen] >> 8) & 0xFF;
        ok = fwrite(rec, 1, 2, out) == 2;
    }
    ok = (fclose(out) == 0) && ok;

done:
    free(frame);
    free(pcm);
    fclose(in);
    return ok;
}
