#!/usr/bin/env bash
# Builds the solution and runs each test class in a process of its own: the launcher's context and the WinForms
# UI thread that Mono binds async continuations to are one per process, and a class's windows must not inherit
# another class's. Ends with the totals on one line ("N passed, N failed").
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build TLauncher.sln -nologo -v q || exit 1
passati=0; falliti=0
for classe in $(grep -ohE 'public class \w+Tests\b' tests/*.cs | awk '{print $3}' | sort -u); do
  uscita=$(timeout 900 dotnet test tests/TLauncher.Tests.csproj --no-build --filter "FullyQualifiedName~TLauncher.Tests.$classe" 2>&1)
  echo "$uscita" | grep -E '\[FAIL\]|Error Message|Passed!|Failed!' -A3 | grep -v '^--$'
  riga=$(echo "$uscita" | grep -E 'Passed!|Failed!' | tail -1)
  p=$(echo "$riga" | sed -nE 's/.*Passed: +([0-9]+).*/\1/p'); f=$(echo "$riga" | sed -nE 's/.*Failed: +([0-9]+),.*/\1/p')
  if [[ -z "$p" ]]; then echo "$classe: nessun risultato"; falliti=$((falliti + 1)); continue; fi
  passati=$((passati + p)); falliti=$((falliti + f))
done
echo "Totale: $passati passed, $falliti failed"
[[ $falliti -eq 0 ]]
