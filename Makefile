# make test: the tests beside the analyzer stand-in; make run: SA beside it, with stubs/device.cfg.
NUGET = $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)
MONO = env LD_PRELOAD=$(CURDIR)/stubs/ttyshim.so MONO_IOMAP=all mono
# Starts stubs/device.py at port $(1) and waits for its link.
DEVICE = rm -f $(1); python3 stubs/device.py $(1) > /dev/null & dev=$$!; \
	timeout 10 sh -c 'until [ -e $(1) ]; do sleep 0.1; done';

.PHONY: test run

stubs/ttyshim.so: stubs/ttyshim.c
	gcc -shared -fPIC -o $@ $< -ldl

test: stubs/ttyshim.so
	dotnet build tests/SA.Tests.csproj
	$(call DEVICE,/tmp/ttySA.test) \
	APPDATA=$$(mktemp -d) timeout 600 xvfb-run -a $(MONO) \
		$(NUGET)/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/SA.Tests.dll; \
	rc=$$?; kill $$dev; exit $$rc

run: stubs/ttyshim.so
	dotnet build src/SA.csproj
	$(call DEVICE,/tmp/ttySA) APPDATA=$(HOME) $(MONO) src/bin/Debug/net48/SA.exe stubs/device.cfg; kill $$dev
