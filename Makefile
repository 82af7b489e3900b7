# Builds everything (native stand-ins, then the .NET solution) and runs all tests.
NATIVE := $(wildcard stubs/*/Makefile)

.PHONY: all native build test
all: test

native:
	@for m in $(NATIVE); do $(MAKE) -C $$(dirname $$m) || exit 1; done

build: native
	dotnet build Brivono.slnx

test: build
	dotnet test Brivono.slnx --no-build
