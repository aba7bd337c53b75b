echo The sample fixpack 2 is not needed
exit 1
