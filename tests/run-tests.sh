#!/usr/bin/env bash
# Builds everything against the PostgreSQL stand-ins (-p:DbStandIn=true) and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet test tests/AnalyseTool.Tests/AnalyseTool.Tests.csproj -p:DbStandIn=true -nologo
