echo Installing the sample fixpack 2
exit 0
