echo Installing the sample fixpack 1
exit 0
