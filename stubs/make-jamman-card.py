#!/usr/bin/env python3
"""Stand-in for a DigiTech JamMan pedal's memory card, which this machine does not have.

Lays out FOLDER/JAMMAN/LOOP01 to LOOP03 as a pedal that never met this program leaves them:
each with a short tone as LOOP.WAV (16-bit mono 44.1 kHz) and its LOOP.XML, and no JMCSync.xml.
Usage: python3 stubs/make-jamman-card.py FOLDER
"""
import math, os, struct, sys, wave

LOOP_XML = ('<?xml version="1.0" encoding="utf-8"?>\n<JamManLoopSetup><LoopMode>Loop</LoopMode>'
            '<Tempo>{tempo}</Tempo><TimeSignature>2</TimeSignature><RhythmType>1</RhythmType>'
            '<StopMode>Stop</StopMode></JamManLoopSetup>\n')

card = os.path.join(sys.argv[1], "JAMMAN")
for slot, (hertz, tempo) in enumerate([(220, 22050), (330, 26460), (440, 18900)], start=1):
    folder = os.path.join(card, "LOOP%02d" % slot)
    os.makedirs(folder, exist_ok=True)
    with wave.open(os.path.join(folder, "LOOP.WAV"), "wb") as loop:
        loop.setnchannels(1)
        loop.setsampwidth(2)
        loop.setframerate(44100)
        loop.writeframes(b"".join(struct.pack("<h", int(12000 * math.sin(2 * math.pi * hertz * i / 44100)))
                                  for i in range(44100)))
    with open(os.path.join(folder, "LOOP.XML"), "w") as xml:
        xml.write(LOOP_XML.format(tempo=tempo))
print(card)
