# make test: installs what is missing, builds the parts, the stubs, the examples and the tests, and
# runs the tests under Xvfb. The other targets start the examples and the stand-in servers.
SYMBOL ?= EURUSD
FROM ?= 2014-03-13
TO ?= 2014-03-13
FOLDER ?= /tmp/alradex
DATAFEED_PORT ?= 8123
BIN = bin/Debug/net48/*
RUN = env MONO_IOMAP=all LD_LIBRARY_PATH=$(CURDIR)/stubs/user32 PATH=$(CURDIR)/stubs/explorer:$$PATH http_proxy=http://127.0.0.1:$(DATAFEED_PORT)
XUNIT = $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe

.PHONY: deps build test transport-example snapper-example chart-example datafeed webservice

deps:
	@command -v mono >/dev/null && command -v xvfb-run >/dev/null && command -v xauth >/dev/null && \
	command -v gcc >/dev/null && command -v xdotool >/dev/null && command -v openssl >/dev/null && [ -e /usr/include/X11/Xlib.h ] || \
	{ apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends \
	  mono-complete xvfb xauth gcc libc6-dev libx11-dev xdotool python3 openssl; }

stubs/user32/libuser32.so: stubs/user32/user32.c
	gcc -shared -fPIC -O2 -Wall -o $@ $< -lX11 -lpthread

CERT = stubs/webservice/alradex.example.pem
TRUST = $${XDG_CONFIG_HOME:-$$HOME/.config}/.mono/new-certs/Trust

# The web service stand-in's certificate for the update address. The build adds it to this user's
# Mono trust store under its subject hash, beside what the store holds.
$(CERT):
	openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=alradex.example \
	  -addext subjectAltName=DNS:alradex.example -keyout stubs/webservice/key.pem -out $@

build: deps stubs/user32/libuser32.so $(CERT)
	mkdir -p $(TRUST) && cp $(CERT) $(TRUST)/$$(openssl x509 -noout -subject_hash -in $(CERT)).0
	dotnet build AlraDex.slnx

test: build
	cd tests/$(BIN) && xvfb-run -a -s "-screen 0 1024x768x24" $(RUN) mono $(XUNIT) Tests.dll -parallel none -noshadow

transport-example: build
	mkdir -p $(FOLDER) && cd $(FOLDER) && $(RUN) mono $(CURDIR)/examples/TransportExample/$(BIN)/TransportExample.exe $(SYMBOL) $(FROM) $(TO) $(FOLDER)

snapper-example: build
	mkdir -p $(FOLDER) && $(RUN) mono examples/SnapperHost/$(BIN)/SnapperHost.exe $(SYMBOL) 60 $(FOLDER) 0

chart-example: build
	mkdir -p $(FOLDER) && cd $(FOLDER) && $(RUN) mono $(CURDIR)/examples/ChartExample/$(BIN)/ChartExample.exe $(SYMBOL) $(FROM) $(TO) Time 5 2 $(FOLDER)

datafeed:
	python3 stubs/datafeed/datafeed.py examples/ticks.csv $(DATAFEED_PORT)

webservice: $(CERT)
	python3 stubs/webservice/webservice.py
