#!/usr/bin/env bash
# Installs what is missing (as root), builds the native stand-ins, the module and its tests, then
# `./build.sh test` runs the tests and `./build.sh example` the host example, both in a 32-bit
# Mono process.
set -euo pipefail
cd "$(dirname "$0")"
top=$PWD

case "$(dpkg --print-architecture)" in
    arm64) arch=armhf; cxx=arm-linux-gnueabihf-g++; m32=; compiler=g++-arm-linux-gnueabihf ;;
    amd64) arch=i386; cxx=g++; m32=-m32; compiler=g++-multilib ;;
    *) echo "no 32-bit Mono for $(dpkg --print-architecture)" >&2; exit 1 ;;
esac
packages="mono-devel libc6:$arch libgcc-s1:$arch libstdc++6:$arch zlib1g:$arch libgssapi-krb5-2:$arch $compiler"

if ! dpkg -s $packages >/dev/null 2>&1; then
    dpkg --add-architecture "$arch"
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi

# The 32-bit Mono runtime cannot be installed beside the 64-bit one: it is unpacked here.
mono=$top/.mono32
if [ ! -x "$mono/usr/bin/mono-sgen" ]; then
    rm -rf "$mono" && mkdir -p "$mono/debs"
    debs="mono-runtime-sgen:$arch mono-runtime-common:$arch"
    (cd "$mono/debs" && { apt-get download $debs || { apt-get update && apt-get download $debs; }; })
    for deb in "$mono"/debs/*.deb; do dpkg -x "$deb" "$mono"; done
    sed -i "s|\$mono_libdir|$mono/usr/lib|g" "$mono/etc/mono/config"
fi

mkdir -p .build
$cxx $m32 -std=c++17 -shared -fPIC -O2 -o .build/libwinstubs.so stubs/*.cpp

run32() {
    LD_LIBRARY_PATH="$mono/usr/lib:$top/.build" MONO_CFG_DIR="$mono/etc" "$mono/usr/bin/mono-sgen" "$@"
}

case "${1:-test}" in
    test)
        dotnet build tests/NppSharp.Tests.csproj -c Release -nologo -v q
        runner=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
        run32 "$runner" tests/bin/Release/net48/NppSharp.Tests.dll -noshadow
        ;;
    example)
        dotnet build example/HostExample.csproj -c Release -nologo -v q
        run32 example/bin/Release/net48/HostExample.exe "${@:2}"
        ;;
esac
