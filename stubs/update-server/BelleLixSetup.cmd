@echo off
rem Stand-in for the client's installer, served by the stub update server: it installs nothing.
echo This placeholder stands for the installer of version 1.1.0; nothing is installed.
pause
