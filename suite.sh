#!/usr/bin/env bash
# Builds the solution, starts the stand-in server, runs the NUnit tests against it with
# nunit-console (extra arguments go to nunit-console), then stops the server it started.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build -nologo -v q ZaltatraFormsClient.slnx
mono stubs/ZaltatraServer/bin/Debug/net48/ZaltatraServer.exe >server.log 2>&1 &
server=$!
trap 'kill $server' EXIT
for i in $(seq 100); do (exec 3<>/dev/tcp/localhost/8082) 2>/dev/null && break; sleep 0.1; done
cd Zaltatra.Forms.Client.Tests/bin/Debug/net48
nunit-console -nologo -noshadow Zaltatra.Forms.Client.Tests.dll "$@"
