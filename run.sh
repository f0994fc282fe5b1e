#!/bin/sh
# Builds the program when needed, then starts it in the folder of card files given (default: the
# current folder), with MONO_IOMAP=all for its Windows paths, stubs/ first on PATH (notepad) and
# stubs/fonts.conf as the fontconfig file (the Windows default font).
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/Trainer.csproj" -v q -nologo -clp:ErrorsOnly || exit 1
cd "${1:-.}" || exit 1
MONO_IOMAP=all PATH="$here/stubs:$PATH" FONTCONFIG_FILE="$here/stubs/fonts.conf" exec mono "$here/bin/Debug/net48/Trainer.exe"
