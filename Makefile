# Builds JamMan "Classic" Looper Manager with Mono's mcs: the library, the program, and the NUnit tests.
MCS = mcs
LIB = bin/JamManClassicLib.dll
EXE = bin/JamManClassicLooperManager.exe
TESTS = bin/JamManClassicTests.dll
LIB_SRC = $(shell find JamManClassicLib -name '*.cs')
EXE_SRC = $(shell find JamManClassicLooperManager -name '*.cs')
TEST_SRC = $(wildcard tests/*.cs)
# tests that open windows need an X display: Xvfb's where there is none
XRUN = $(if $(DISPLAY),,xvfb-run -a)

all: $(LIB) $(EXE)

$(LIB): $(LIB_SRC)
	mkdir -p bin
	$(MCS) -target:library -out:$@ -r:System.Web -r:System.Xml $(LIB_SRC)

# mcs leaves the PE header's link time 0: the About box reads its build date there
$(EXE): $(EXE_SRC) $(LIB)
	$(MCS) -target:winexe -out:$@ -r:$(LIB) -pkg:gtk-sharp-2.0 -r:Mono.Posix -r:System.Web $(EXE_SRC)
	pe=$$(od -An -tu4 -j60 -N4 $@); t=$$(date +%s); \
	printf "$$(printf '\\%03o' $$((t & 255)) $$((t >> 8 & 255)) $$((t >> 16 & 255)) $$((t >> 24 & 255)))" \
	| dd of=$@ bs=1 seek=$$((pe + 8)) conv=notrunc status=none

$(TESTS): $(TEST_SRC) $(LIB) $(EXE)
	$(MCS) -target:library -out:$@ -r:$(LIB) -r:$(EXE) -pkg:gtk-sharp-2.0 -pkg:nunit -r:System.Xml $(TEST_SRC)

# nunit-console's summary, then the same counts as one plain 'N passed, N failed' line
test: $(TESTS)
	cd bin && rm -f TestResult.xml && { $(XRUN) nunit-console -nologo -noshadow JamManClassicTests.dll; status=$$?; \
	sed -n 's/.*<test-results[^>]* total="\([0-9]*\)" errors="\([0-9]*\)" failures="\([0-9]*\)".*/\1 \2 \3/p' TestResult.xml \
	| awk '{ print $$1 - $$2 - $$3 " passed, " $$2 + $$3 " failed" }'; exit $$status; }

run: all
	mono $(EXE)

clean:
	rm -rf bin

.PHONY: all test run clean
